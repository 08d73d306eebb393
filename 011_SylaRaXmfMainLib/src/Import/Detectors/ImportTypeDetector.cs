/*
 * Picks the importer type for a file, for raw text or for a line array. Only the string overload
 * inspects its input; the other two always return JalsavoIqDataIdImporter.
 */
using System;
using System.IO;
using SylaRa.Xmf.Entities.Import;
using SylaRa.Xmf.MainLib.Import.JalsavoIQ;

namespace SylaRa.Xmf.MainLib.Import.Detectors
{
    public class ImportTypeDetector
    {
        #region Methods
        
        public Type GetImporterType(FileInfo fileInfo)
		{
			return typeof(JalsavoIqDataIdImporter);
		}

        public Type GetImporterType(string data)
        {
            var indexOf1 = data.IndexOf("\r", StringComparison.Ordinal);
            var indexOf2 = data.IndexOf("\n", StringComparison.Ordinal);

            // Takes the text before the later of the first "\r" and the first "\n". For "a=1\r\nb"
            // that is "a=1\r", which holds "=", so the DataId importer is chosen. Text with no
            // line break gives an empty prefix and the line-by-line importer.
            var dataSubString = data.Substring(0, Math.Max(0, Math.Max(indexOf1, indexOf2)));
            var containsLine = dataSubString.Contains("=");

            if(!containsLine)
                return typeof(JalsavoIqLineByLineImporter);


            return typeof(JalsavoIqDataIdImporter);
        }

        public Type GetImporterType(string[] data)
        {
            return typeof(JalsavoIqDataIdImporter);
        }

        #endregion
    }
}
