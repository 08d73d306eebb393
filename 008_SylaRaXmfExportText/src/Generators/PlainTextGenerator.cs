/*
 * Writes all items as one plain-text report. It starts with a title block holding the product
 * name, export time and website. Then, for each measurement item and then each statistics item, it
 * writes the Name and Created lines and one Name: value line per named value, with dashed lines
 * between items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;

namespace SylaRa.Xmf.Export.Text.Generators
{
    internal class PlainTextGenerator : ITextGenerator
    {
        public IEnumerable<KeyValuePair<string, string>> Generate(IExportData data, IExportConfiguration configuration, IExportBranding branding)
        {
            var stringBuilder = new StringBuilder();
            var itemsList = data.MeasurementItems.ToList();
            itemsList.AddRange(data.StatisticsItems);

            WriteHeader(branding, stringBuilder);
            foreach (var measurementItem in itemsList)
            {
                WriteMeasurement(measurementItem, stringBuilder);
            }

            var dictionary = new Dictionary<string, string> { { data.FileName, stringBuilder.ToString() } };
            return dictionary;
        }

        private void WriteHeader(IExportBranding branding, StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine("=== " + branding.ProductName + " Measurements ===" + Environment.NewLine);
            // The export time is local and formatted with the invariant culture.
            stringBuilder.AppendLine("Exported: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ", " + branding.ProductWebsite);
            stringBuilder.AppendLine(Environment.NewLine + "------------------" + Environment.NewLine);
        }

        private static void WriteMeasurement(IMeasurementItem measurementItem, StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine("Name: " + measurementItem.Name);
            stringBuilder.AppendLine("Created: " + measurementItem.Created);
            // Values with a null or empty name are skipped; the rest are formatted with the
            // current UI culture.
            var validValues = measurementItem.Values.Where(val => !string.IsNullOrEmpty(val.Name));
            foreach (var measurementValue in validValues)
            {
                stringBuilder.AppendLine(string.Format(CultureInfo.CurrentUICulture, "{0}: {1}", measurementValue.Name, measurementValue.Value));
            }

            stringBuilder.AppendLine(Environment.NewLine + "------------------" + Environment.NewLine);
        }
    }
}
