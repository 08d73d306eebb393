/*
 * Writes all items into one Markdown document, with measurement items before statistics items
 * throughout. The document opens with a title line carrying the export time and website, then a
 * summary table across every item. After that comes a section per item with its own one-row table.
 * The summary uses the sorted value names from MeasurementHelper, while each item section lists
 * all of that item's values in their stored order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;
using Helper = SylaRa.Xmf.Export.Text.Helper;

namespace SylaRa.Xmf.Export.Text.Generators
{
    internal class MarkdownGenerator : ITextGenerator
    {
        public IEnumerable<KeyValuePair<string, string>> Generate(IExportData data, IExportConfiguration configuration, IExportBranding branding)
        {
            var stringBuilder = new StringBuilder();
            var itemsList = data.MeasurementItems.ToList();
            itemsList.AddRange(data.StatisticsItems);
            WriteHeader(branding, stringBuilder);
            WriteSummaryTable(itemsList, stringBuilder);

            foreach (var measurementItem in itemsList)
            {
                WriteMeasurement(measurementItem, stringBuilder);

            }
            var dictionary = new Dictionary<string, string> { { data.FileName, stringBuilder.ToString() } };
            return dictionary;
        }

        private void WriteHeader(IExportBranding branding, StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine("# " + branding.ProductName + " Measurements\r\n");
            // The time is local and formatted with the invariant culture. The embedded \r\n plus
            // AppendLine's own line break leaves a blank line after each header line.
            stringBuilder.AppendLine("Exported: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ", <" + branding.ProductWebsite + ">\r\n");
        }

        private void WriteSummaryTable(List<IMeasurementItem> list, StringBuilder stringBuilder)
        {
            var valueNames = Helper.MeasurementHelper.GetSortedValueNames(list, "Name", "Serviced", "Calibrated", "Device", "##01");
            // The variable first is reused to build each table line in turn. For items X and Y the
            // lines are | | X | Y | and then | :--- | ---: | ---: |, which left-aligns the label
            // column and right-aligns the value columns.
            var first = "|";
            foreach (var measurementItem in list)
            {
                first = first + " | " + TableSafe(measurementItem.Name);
            }
            stringBuilder.AppendLine(first + " |");
            first = "| :--- |";
            for (var i = 0; i < list.Count; i++)
            {
                first += " ---: |";
            }

            stringBuilder.AppendLine(first);
            foreach (var valueName in valueNames)
            {
                first = "| **" + TableSafe(valueName) + "** |";
                foreach (var item in list)
                {
                    var value = item.Values.FirstOrDefault(measurementValue => measurementValue.Name == valueName);
                    // A missing value leaves the cell empty. Display values are written as they
                    // are; only item names and row labels pass through TableSafe.
                    first += value == null ? " |" : value.DisplayValue + " |";
                }
                stringBuilder.AppendLine(first);
            }
            stringBuilder.AppendLine(string.Empty);
        }

        /// <summary>
        /// Replaces pipe characters, which would otherwise split a table cell, with underscores.
        /// </summary>
        private string TableSafe(string value)
        {
            return value.Replace("|", "_");
        }

        private static void WriteMeasurement(IMeasurementItem measurementItem, StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine("## " + measurementItem.Name + "\r\n");
            var str = "|";
            var str2 = "|";
            var str3 = "|";
            foreach (var measurementValue in measurementItem.Values)
            {
                str = str + " " + measurementValue.Name + " |";
                str2 += " ---: |";
                str3 = str3 + " " + measurementValue.DisplayValue + " |";
            }
            stringBuilder.AppendLine(str);
            stringBuilder.AppendLine(str2);
            stringBuilder.AppendLine(str3);
            stringBuilder.AppendLine("\r\n");
        }
    }
}
