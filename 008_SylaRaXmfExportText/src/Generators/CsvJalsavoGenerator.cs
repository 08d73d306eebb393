/*
 * Writes each measurement item and each statistics item to its own text file of comma-separated
 * lines. Generate derives the file names from data.FileName. GenerateFileContent writes the item's
 * source-named values, followed by the points of its first series. The result is a Dictionary
 * filled with Add, so two items that map to the same file name cause an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;

namespace SylaRa.Xmf.Export.Text.Generators
{
    public class CsvJalsavoGenerator : ITextGenerator
    {
        public IEnumerable<KeyValuePair<string, string>> Generate(IExportData data, IExportConfiguration configuration,
            IExportBranding branding)
        {
            var dictionary = new Dictionary<string, string>();
            var ext = Path.GetExtension(data.FileName);
            var name = Path.GetFileNameWithoutExtension(data.FileName);
            var directory = Path.GetDirectoryName(data.FileName) ?? string.Empty;

            var measurementCounter = 1;

            var list = data.MeasurementItems.ToList();
            foreach (var measurementItem in list)
            {
                var md = GenerateFileContent(measurementItem);
                // A single measurement item keeps the given file name. With more items, a
                // three-digit counter is added, so report.txt becomes report-001.txt,
                // report-002.txt and so on.
                var fileName2 = list.Count() <= 1
                    ? data.FileName
                    : Path.Combine(directory, string.Format(CultureInfo.InvariantCulture, "{0}-{1:D3}{2}", name, measurementCounter, ext));
                dictionary.Add(fileName2, md);
                measurementCounter++;
            }

            list = data.StatisticsItems.ToList();
            foreach (var measurementItem in list)
            {
                var md2 = GenerateFileContent(measurementItem);
                // Statistics files are named after the item with its spaces removed, for example
                // report-MeanValue.txt for an item named Mean Value.
                var fileName3 = Path.Combine(directory, string.Format(CultureInfo.InvariantCulture, "{0}-{1}{2}", name, measurementItem.Name.Replace(" ", string.Empty), ext));
                dictionary.Add(fileName3, md2);
            }

            return dictionary;
        }

        private string GenerateFileContent(IMeasurementItem item)
        {
            var builder = new StringBuilder();

            // Before the first written value only, a ##01,##01 line is inserted unless that
            // value's source name already starts with ##.
            var generated01 = true;
            foreach (var measurementValue in item.Values.Where(itm => !string.IsNullOrEmpty(itm.SourceName)))
            {
                if (generated01 && !measurementValue.SourceName.StartsWith("##", StringComparison.Ordinal))
                {
                    builder.AppendLine("##01,##01");
                }
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1}", measurementValue.SourceName, FormatNumeric(measurementValue.Value)));
                generated01 = false;
            }

            var firstOrDefault = item.Series.FirstOrDefault();
            if (firstOrDefault != null)
            {
                var values = firstOrDefault.Points;
                foreach (var seriesPoint in values)
                {
                    // X is shifted by 20 and written with an explicit sign and two decimals, and Y
                    // is written with two decimals, so a point (25.5, 3) becomes +5.50,3.00.
                    builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:+0.00;-0.00},{1:0.00}",
                        seriesPoint.ValueX - 20, seriesPoint.ValueY));
                }
            }


            return builder.ToString();
        }

        /// <summary>
        /// Doubles use two decimals, a point and no grouping, so 1234.5 gives 1234.50; other values
        /// go through ToString.
        /// </summary>
        private static object FormatNumeric(object value)
        {
            if (value is double)
            {
                return ((double)value).ToString("N2", new NumberFormatInfo
                {
                    NumberDecimalSeparator = ".",
                    NumberGroupSeparator = string.Empty
                });
            }

            return value.ToString();
        }
    }
}
