/*
 * Contract for format generators that return output text keyed by the file path it should be
 * written to.
 */
using System.Collections.Generic;
using SylaRa.Xmf.Entities.Export;

namespace SylaRa.Xmf.Export.Text
{
    internal interface ITextGenerator
    {
        IEnumerable<KeyValuePair<string, string>> Generate(IExportData data, IExportConfiguration configuration, IExportBranding branding);
    }
}
