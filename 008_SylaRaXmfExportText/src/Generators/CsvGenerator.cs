/*
 * Turns export data into one CSV text, with measurement items written before statistics items.
 * Generate checks the configuration and then builds one of two layouts. The vertical layout has
 * one row per item and one column per value name, and the horizontal layout transposes it. Both
 * layouts take their columns from BuildHeader, which starts from a fixed first column for the item
 * name. Every cell passes through FormatNumeric and MaskValue, and only known values are written,
 * so a missing value leaves an empty cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;

namespace SylaRa.Xmf.Export.Text.Generators
{
    public class CsvGenerator : ITextGenerator
    {
        public IEnumerable<KeyValuePair<string, string>> Generate(IExportData data, IExportConfiguration configuration,
            IExportBranding branding)
        {
            var dictionary = new Dictionary<string, string>();
            // A configuration of another type, or a missing or empty cell separator, produces a
            // single entry with an empty key and a quoted error message instead of CSV.
            var csvConfiguration = configuration as CsvConfiguration;
            if (csvConfiguration == null || csvConfiguration.CellSeparator == null ||
                csvConfiguration.CellSeparator.Length <= 0)
            {
                dictionary.Add(string.Empty, "\"Export configuration is invalid\"");
                return dictionary;
            }

            var stringBuilder = new StringBuilder();
            if (csvConfiguration.VerticalOrientation)
            {
                BuildVertically(data, csvConfiguration, stringBuilder);
            }
            else
            {
                BuildHorizontally(data, csvConfiguration, stringBuilder);
            }

            dictionary.Add(data.FileName, stringBuilder.ToString());
            return dictionary;
        }

        private void BuildHorizontally(IExportData data, CsvConfiguration configuration, StringBuilder stringBuilder)
        {
            // Only the first character of the separator is used.
            var separator = configuration.CellSeparator[0];
            var itemsList = data.MeasurementItems.ToList();
            itemsList.AddRange(data.StatisticsItems);
            var columns = new Collection<string> {"Measurement Name"};
            BuildHeader(data.MeasurementItems, columns);
            BuildHeader(data.StatisticsItems, columns);

            // The first pass, for the fixed Measurement Name column, writes the item names, and
            // each later pass writes one value name across all items. With columns Measurement
            // Name and A, items X and Y, headers on, and a value for A only on X, the rows are
            // "Measurement Name","X","Y" and then "A","1.00","".
            var isFirstColumn = true;
            for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
            {
                var currentColumnname = columns[columnIndex];
                if (configuration.GenerateHeader)
                {
                    stringBuilder.Append(MaskValue(currentColumnname) + separator);
                }

                for (int itemIndex = 0; itemIndex < itemsList.Count; itemIndex++)
                {
                    var currentItem = itemsList[itemIndex];
                    // The last cell of a row ends the line instead of taking a separator, so no
                    // row ends with a trailing separator.
                    var isLastItem = itemIndex == itemsList.Count - 1;
                    string valueToWrite;
                    if (isFirstColumn)
                    {
                        valueToWrite = MaskValue(currentItem.Name);
                    }
                    else
                    {
                        var value = currentItem.Values.FirstOrDefault(val => val.Name == currentColumnname && !val.UnknownValue);
                        // Items that lack this value, or know it only as unknown, get an empty,
                        // unquoted cell, as in the vertical layout.
                        valueToWrite = value != null ? MaskValue(FormatNumeric(value.Value, configuration)) : string.Empty;
                    }

                    if (isLastItem)
                    {
                        stringBuilder.AppendLine(valueToWrite);
                    }
                    else
                    {
                        stringBuilder.Append(valueToWrite + separator);
                    }
                }

                isFirstColumn = false;
            }
        }

        private void BuildVertically(IExportData data, CsvConfiguration csvConfiguration, StringBuilder stringBuilder)
        {
            var columns = new Collection<string> {"Measurement Name"};
            BuildHeader(data.MeasurementItems, columns);
            BuildHeader(data.StatisticsItems, columns);

            if (csvConfiguration.GenerateHeader)
            {
                var headerStringBuilder = new StringBuilder();
                foreach (var column in columns)
                {
                    headerStringBuilder.Append(MaskValue(column) + csvConfiguration.CellSeparator[0]);
                }
                // Each column name was followed by a separator, and the last one is dropped by
                // taking all but the final character. The columns list always holds at least the
                // first column, so the length is never zero.
                stringBuilder.AppendLine(headerStringBuilder.ToString(0, headerStringBuilder.Length - 1));

            }

            foreach (var measurementItem in data.MeasurementItems)
            {
                WriteMeasurement(measurementItem, stringBuilder, columns, csvConfiguration);
            }

            foreach (var measurementItem in data.StatisticsItems)
            {
                WriteMeasurement(measurementItem, stringBuilder, columns, csvConfiguration);
            }
        }

        /// <summary>
        /// Appends each non-empty value name not yet present, in the order first seen across the
        /// items. The columns collection is shared state that both calls extend, and the same
        /// collection is returned.
        /// </summary>
        private Collection<string> BuildHeader(IEnumerable<IMeasurementItem> measurementItems, Collection<string> columns)
        {
            foreach (var measurementItem in measurementItems)
            {
                var validValues = measurementItem.Values.Where(val => !string.IsNullOrEmpty(val.Name));
                foreach (var measurementValue in validValues)
                {
                    if (!columns.Contains(measurementValue.Name))
                    {
                        columns.Add(measurementValue.Name);
                    }
                }
            }

            return columns;
        }

        /// <summary>
        /// Converts with the invariant culture, doubles every quote and wraps the result in quotes,
        /// so a"b becomes "a""b".
        /// </summary>
        private static string MaskValue(object value)
        {
            var stringValue = Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\"", "\"\"");
            return "\"" + stringValue + "\"";
        }

        /// <summary>
        /// Writes one row: the quoted item name, then each known value at the index of its column.
        /// Gaps and the end of the row are padded with separators, so every row has as many cells
        /// as there are columns. With columns Measurement Name, A, B, C and known values for A and
        /// C, keys 1 and 3 give one separator before A, two before C and none after, since 4 - 3 -
        /// 1 is 0. An item with no values gets three trailing separators.
        /// </summary>
        private static void WriteMeasurement(IMeasurementItem measurementItem, StringBuilder stringBuilder,
            Collection<string> columns, CsvConfiguration configuration)
        {
            // Two known values with the same name map to the same column index; the first one is
            // written, as in the horizontal layout.
            var csKeyValuePairs = measurementItem.Values.Where(value => !value.UnknownValue && !string.IsNullOrEmpty(value.Name))
                .GroupBy(value => columns.IndexOf(value.Name))
                .ToDictionary(group => group.Key, group => group.First().Value).Where(kvp => kvp.Key >= 0);

            stringBuilder.Append(MaskValue(measurementItem.Name));

            // prefix holds the index of the column last written; the item name occupies index 0.
            var prefix = 0;
            foreach (var kvp in csKeyValuePairs.OrderBy(item => item.Key))
            {
                var iteration = kvp.Key - prefix;
                stringBuilder.Append(new string(configuration.CellSeparator[0], iteration));
                var value = FormatNumeric(kvp.Value, configuration);
                stringBuilder.Append(MaskValue(value));
                prefix = kvp.Key;
            }

            stringBuilder.AppendLine(new string(configuration.CellSeparator[0], Math.Max(0, columns.Count - prefix - 1)));
        }

        /// <summary>
        /// Doubles use "N2", so 1234.5 with "," and "." gives "1.234,50"; null is an empty cell;
        /// any other value goes through ToString.
        /// </summary>
        private static object FormatNumeric(object value, CsvConfiguration configuration)
        {
            if (value is double)
            {
                return ((double)value).ToString("N2", new NumberFormatInfo
                {
                    NumberDecimalSeparator = configuration.DecimalSeparator,
                    NumberGroupSeparator = configuration.ThousandsSeparator
                });
            }

            return value == null ? string.Empty : value.ToString();
        }
    }
}
