/*
 * Exports result data as text files by picking a generator from the data's format string, letting
 * it produce the file contents, and writing each one to its path. CreateExportConfiguration
 * separately picks the configuration object for a format, and only "csv" gets a dedicated type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using SylaRa.Xmf.Entities.Export;
using SylaRa.Xmf.Export.Text.Generators;

namespace SylaRa.Xmf.Export.Text
{
    public class TextExporter : IResultExportModule
    {
        public void Export(IExportData data, IExportConfiguration configuration, IExportBranding branding)
        {
            ITextGenerator generator;
            // The format match is exact and case-sensitive, so "CSV" or "Plain" falls to the
            // default and throws.
            switch (data.Format)
            {
                case "plain":
                    generator = new PlainTextGenerator();
                    break;
                case "csv":
                    generator = new CsvGenerator();
                    break;
                case "csv-jalsavo":
                    generator = new CsvJalsavoGenerator();
                    break;
                case "markdown":
                    generator = new MarkdownGenerator();
                    break;
                case "html":
                    generator = new HtmlGenerator();
                    break;
                default:
                    throw new NotImplementedException("Export format '" + data.Format + "' is not supported.");
            }
            IEnumerable<KeyValuePair<string, string>> contentPerFile = generator.Generate(data, configuration, branding);
            // Each pair is written as it is enumerated, so a failure partway leaves earlier files
            // already on disk.
            foreach (KeyValuePair<string, string> content in contentPerFile)
            {
                string path = content.Key;
                string exportString = content.Value;
                // WriteAllText creates the file or overwrites an existing one, so if two pairs
                // share a path, the last content wins.
                File.WriteAllText(path, exportString);
            }
        }

        public IExportConfiguration CreateExportConfiguration(IExportData data)
        {
            switch (data.Format)
            {
                // Only plain "csv" gets CsvConfiguration; "csv-jalsavo" and every other format get
                // a BlankExportConfiguration.
                case "csv":
                    return new CsvConfiguration();
                default:
                    return new BlankExportConfiguration();
            }
        }
    }
}
