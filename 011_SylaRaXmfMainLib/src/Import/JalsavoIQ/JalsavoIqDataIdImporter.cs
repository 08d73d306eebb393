/*
 * Parses a text export of key/value lines into a single measurement item for the "JalsavoIQ"
 * device. Each of the three Import overloads turns its input into an array of lines and hands it
 * to ImportData. ImportData picks a separator from the first line and splits every line at its
 * first separator. Pairs before the curve section become named values through the _valueMapping
 * table and GetConvertedValue. From the first key starting with "D-" or "-" onward, pairs become
 * points of a gonio line series. Only the file-based overload then copies the import item's name
 * onto the result.
 */
namespace SylaRa.Xmf.MainLib.Import.JalsavoIQ
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using SylaRa.Core.Extensions;
    using SylaRa.Core.Logging;
    using SylaRa.Core.Models;
    using Entities;
    using Entities.Import;

    internal class JalsavoIqDataIdImporter : IImporter
    {
        public ICollection<IMeasurementItem> Import(IImportItem importItem, ICollection<string> errors)
        {
            Log.Advanced("Starting import with JalsavoDataIdImporter...");
            Log.Advanced("Importing from IImportItem with location {0}".FormatInvariant(importItem.Location));

            // A missing file returns null rather than an empty collection, so callers must handle
            // null as well as a list.
            if (!System.IO.File.Exists(importItem.Location))
            {
                Log.Advanced("File does not exist, exiting.");
                return null;
            }

            var data = System.IO.File.ReadAllLines(importItem.Location);
            Log.Advanced(data);
            var result = ImportData(data, errors);
            // Only this overload stamps the import item's name onto the result; the array and
            // string overloads return items with Name left unset.
            result.ForEach(item => item.Name = importItem.Name);
            return result;
        }

        public ICollection<IMeasurementItem> Import(string[] data, ICollection<string> errors)
        {
            Log.Advanced("Starting import with JalsavoDataIdImporter...");
            Log.Advanced("Importing from string array");
            Log.Advanced(data);
            var result = ImportData(data, errors);
            Log.Advanced("Import done.");
            return result;
        }

        public ICollection<IMeasurementItem> Import(string data, ICollection<string> errors)
        {
            Log.Advanced("Starting import with JalsavoDataIdImporter...");
            Log.Advanced("Importing from string");
            // Because "\r\n" is listed first, a Windows line ending splits once instead of leaving
            // an empty line between rows. Any empty lines that remain have no separator and are
            // skipped in ImportData.
            var lines = data.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            Log.Advanced(data);
            var result = ImportData(lines, errors);
            Log.Advanced("Import done.");
            return result;
        }

        private IList<IMeasurementItem> ImportData(string[] data, ICollection<string> errors)
        {
            var separator = DetectSeparator(data);
            // Logs the separator as hex character codes so a tab is visible in the log: tab logs
            // as "09", "=" as "3D" and comma as "2C".
            Log.Advanced("Detected separator: " + string.Join("", separator.Select(c => $"{Convert.ToInt32(c):X2}")));

            var measurementItem = new MeasurementItem
            {
                Device = "JalsavoIQ"
            };

            // The "Name" value is added with a null value, and nothing in this method fills it in.
            measurementItem.Values.Add(
                new MeasurementValue
                {
                    Name = "Name",
                    Value = null,
                    Significance = MeasurementValueSignificance.Regular,
                    CompareOption = CompareOption.NoCompare,
                    Statistics = false
                });

            measurementItem.Values.Add(new MeasurementValue
            {
                Name = "Device",
                Value = measurementItem.Device,
                Significance = MeasurementValueSignificance.Important,
                CompareOption = CompareOption.NoCompare,
                Statistics = false
            });

            var inGonioPart = false;
            var gonioSeries = new MeasurementSeries { Title = "Gonio Curve", SeriesType = SeriesType.Line, XAxisName = "Angle", YAxisName = "Value" };
            // After the loop this is true only if every curve point had a y value of zero (below
            // double.Epsilon in magnitude), or if there were no curve points at all.
            var isDistributionCurve = true;

            foreach (var line in data)
            {
                var lineKeyValue = ExtractKeyValuePair(line, separator);
                // Lines without the separator, including empty lines, come back with a null key
                // and are dropped.
                if (string.IsNullOrEmpty(lineKeyValue.Key))
                {
                    continue;
                }

                // A key such as "D-3" or "-2,5" starts the curve section. A key like "DOI" does
                // not, because it lacks the dash after the D.
                if (!inGonioPart && (lineKeyValue.Key.StartsWithOrdinal("D-") || lineKeyValue.Key.StartsWithOrdinal("-")))
                {
                    inGonioPart = true;
                }

                if (inGonioPart)
                {
                    // Commas become dots before the invariant conversion, so "1,5" reads as 1.5
                    // whatever the current culture.
                    var yvalue = Convert.ToDouble(lineKeyValue.Value.Replace(",", "."), CultureInfo.InvariantCulture);
                    isDistributionCurve = isDistributionCurve && Math.Abs(yvalue) < double.Epsilon;
                    double xvalue;
                    // Keys starting with "D" lose that letter before parsing, so "D-3" reads as -3
                    // and gives x = -3 + 20 = 17. Other keys parse whole, so "-3,5" becomes -3.5
                    // and x = 16.5.
                    if (lineKeyValue.Key.StartsWith("D", StringComparison.Ordinal))
                    {
                        xvalue = Convert.ToDouble(lineKeyValue.Key.Substring(1).Replace(",", "."), CultureInfo.InvariantCulture) + 20.0;
                    }
                    else
                    {
                        xvalue = Convert.ToDouble(lineKeyValue.Key.Replace(",", "."), CultureInfo.InvariantCulture) + 20.0;
                    }
                    // Information keeps the raw value text next to the parsed y value.
                    gonioSeries.AddPoint(new SeriesPoint { ValueX = xvalue, ValueY = yvalue, Information = lineKeyValue.Value });
                }
                else
                {
                    // Lookup uses the dictionary's default case-sensitive comparer, which is why
                    // both "Pass/Fail" and "PASS/FAIL" are listed. An unmapped key keeps its own
                    // name and raw text, and is marked UnknownValue, Unimportant, NoCompare and
                    // excluded from statistics.
                    var mapping = _valueMapping.ContainsKey(lineKeyValue.Key) ? _valueMapping[lineKeyValue.Key] : null;
                    var newValue = new MeasurementValue
                    {
                        SourceName = lineKeyValue.Key,
                        Name = mapping == null ? lineKeyValue.Key : mapping.Name,
                        Value = mapping == null ? lineKeyValue.Value : GetConvertedValue(lineKeyValue.Value, mapping),
                        CompareOption = mapping == null ? CompareOption.NoCompare : mapping.CompareOption,
                        Significance = mapping == null ? MeasurementValueSignificance.Unimportant : mapping.Significance,
                        Statistics = mapping != null && mapping.Statistics,
                        UnknownValue = mapping == null
                    };

                    measurementItem.AddValue(newValue);
                }

            }

            // The series is attached only when at least one curve point was read, so files without
            // a curve section get no empty series.
            if (gonioSeries.Points.Any())
            {
                measurementItem.Series.Add(gonioSeries);
            }

            // The result is always a one-element list, even when no line produced a value; only
            // the file overload can return null.
            return new List<IMeasurementItem> { measurementItem };
        }

        private string DetectSeparator(string[] lines)
        {
            var separator = ",";
            if (lines.Length <= 0)
            {
                return separator;
            }

            // Only the first line decides the separator. Tab beats "=", which beats comma. For
            // example, "Serial No.=123" selects "=", while a first line with none of the three
            // falls back to comma, as does an empty array.
            separator = lines[0].IndexOf('\t') >= 0 ? "\t" : lines[0].IndexOf('=') >= 0 ? "=" : ",";
            return separator;
        }

        private object GetConvertedValue(string value, ValueMappingItem mapping)
        {
            // Raw text listed as unavailable, such as "N/A" for "60GUh", becomes a null value
            // instead of reaching the numeric conversion and throwing.
            if (mapping.UnavailableIndicators != null && mapping.UnavailableIndicators.Contains(value))
            {
                return null;
            }

            if (mapping.TargetType == typeof(double))
            {
                // Commas are turned into dots before the invariant conversion, matching the curve
                // parsing, so "45,2" gives 45.2.
                return Convert.ToDouble(value.Replace(",", "."), CultureInfo.InvariantCulture);
            }

            if (mapping.TargetType == typeof(int))
            {
                // Unlike the double branch, this uses the current culture and does no comma
                // replacement.
                return Convert.ToInt32(value);
            }

            // Any other target type, including typeof(string), keeps the raw text unchanged.
            return value;
        }

        private KeyValuePair<string, string> ExtractKeyValuePair(string line, string separator)
        {
            // The split is at the first occurrence only, so with a comma separator "HAZE,1,5"
            // gives key "HAZE" and value "1,5", later read as 1.5. Skipping just one character
            // after pos matches the single-character separators DetectSeparator returns.
            var pos = line.IndexOf(separator, StringComparison.Ordinal);
            if (pos < 0)
            {
                return new KeyValuePair<string, string>(null, line);
            }

            // The key is not trimmed, so surrounding spaces stop it from matching a _valueMapping
            // entry and it is kept as an unknown value.
            string key = line.Substring(0, pos);
            string value = line.Substring(pos + 1);
            return new KeyValuePair<string, string>(key, value);
        }

        /// <summary>
        /// Maps device keys to display names and conversion settings. Several keys share a display
        /// name, for example "60GU" and "GLOSS60" both become "60°". Only "60GUh" declares an
        /// unavailable marker.
        /// </summary>
        private readonly Dictionary<string, ValueMappingItem> _valueMapping = new Dictionary<string, ValueMappingItem>
        {
            { "60GU", new ValueMappingItem("60°", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "60GUh", new ValueMappingItem("60GUh", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double)){UnavailableIndicators = new [] {"N/A"} }},
            { "GLOSS20", new ValueMappingItem("20°", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "GLOSS60", new ValueMappingItem("60°", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "GLOSS85", new ValueMappingItem("85°", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "HAZE", new ValueMappingItem("Haze", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "HAZE C", new ValueMappingItem("Haze C", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "LogHAZE", new ValueMappingItem("LogHaze", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "LogHAZE C", new ValueMappingItem("LogHaze C", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "RIQ", new ValueMappingItem("RIQ", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "DOI", new ValueMappingItem("DOI", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "Rspec", new ValueMappingItem("RSPEC", MeasurementValueSignificance.Regular, CompareOption.GreaterIsBetter, true, typeof(double))},
            { "Pass/Fail", new ValueMappingItem("Pass/Fail", MeasurementValueSignificance.Regular, CompareOption.NoCompare, false, typeof(string))},
            { "PASS/FAIL", new ValueMappingItem("Pass/Fail", MeasurementValueSignificance.Regular, CompareOption.NoCompare, false, typeof(string))},
            { "Date", new ValueMappingItem("DeviceDate", MeasurementValueSignificance.Regular, CompareOption.NoCompare, false, typeof(string))},
            { "Time", new ValueMappingItem("DeviceTime", MeasurementValueSignificance.Regular, CompareOption.NoCompare, false, typeof(string))},
            { "Calibrated", new ValueMappingItem("Calibrated", MeasurementValueSignificance.Important, CompareOption.GreaterIsBetter, false, typeof(string))},
            { "Certified", new ValueMappingItem("Serviced", MeasurementValueSignificance.Important, CompareOption.GreaterIsBetter, false, typeof(string))},
            { "Serial No.", new ValueMappingItem("S/N", MeasurementValueSignificance.Unimportant, CompareOption.NoCompare, false, typeof(string))},
            { "DOI Standard", new ValueMappingItem("Image", MeasurementValueSignificance.Unimportant, CompareOption.NoCompare, false, typeof(string))},
            { "Cdiode", new ValueMappingItem("CDiode", MeasurementValueSignificance.Unimportant, CompareOption.NoCompare, false, typeof(int))},
        };

        private readonly double[] _jalsavoIqAngles = { 16.01, 16.04, 16.06, 16.09, 16.12, 16.15, 16.18, 16.21, 16.23, 16.26, 16.29, 16.32, 16.35, 16.38, 16.4, 16.43, 16.46, 16.49, 16.52, 16.54, 16.57, 16.6, 16.63, 16.66, 16.69, 16.71, 16.74, 16.77, 16.8, 16.83, 16.86, 16.88, 16.91, 16.94, 16.97, 17.0, 17.03, 17.05, 17.08, 17.11, 17.14, 17.17, 17.2, 17.22, 17.25, 17.28, 17.31, 17.34, 17.37, 17.39, 17.42, 17.45, 17.48, 17.51, 17.54, 17.56, 17.59, 17.62, 17.65, 17.68, 17.71, 17.73, 17.76, 17.79, 17.82, 17.85, 17.88, 17.9, 17.93, 17.96, 17.99, 18.02, 18.05, 18.07, 18.1, 18.13, 18.16, 18.19, 18.22, 18.24, 18.27, 18.3, 18.33, 18.36, 18.39, 18.41, 18.44, 18.47, 18.5, 18.53, 18.56, 18.58, 18.61, 18.64, 18.67, 18.7, 18.73, 18.75, 18.78, 18.81, 18.84, 18.87, 18.9, 18.92, 18.95, 18.98, 19.01, 19.04, 19.07, 19.09, 19.12, 19.15, 19.18, 19.21, 19.24, 19.26, 19.29, 19.32, 19.35, 19.38, 19.41, 19.43, 19.46, 19.49, 19.52, 19.55, 19.58, 19.6, 19.63, 19.66, 19.69, 19.72, 19.75, 19.77, 19.8, 19.83, 19.86, 19.89, 19.92, 19.94, 19.97, 20.0, 20.03, 20.06, 20.08, 20.11, 20.14, 20.17, 20.2, 20.23, 20.25, 20.28, 20.31, 20.34, 20.37, 20.4, 20.42, 20.45, 20.48, 20.51, 20.54, 20.57, 20.59, 20.62, 20.65, 20.68, 20.71, 20.74, 20.76, 20.79, 20.82, 20.85, 20.88, 20.91, 20.93, 20.96, 20.99, 21.02, 21.05, 21.08, 21.1, 21.13, 21.16, 21.19, 21.22, 21.25, 21.27, 21.3, 21.33, 21.36, 21.39, 21.42, 21.44, 21.47, 21.5, 21.53, 21.56, 21.59, 21.61, 21.64, 21.67, 21.7, 21.73, 21.76, 21.78, 21.81, 21.84, 21.87, 21.9, 21.93, 21.95, 21.98, 22.01, 22.04, 22.07, 22.1, 22.12, 22.15, 22.18, 22.21, 22.24, 22.27, 22.29, 22.32, 22.35, 22.38, 22.41, 22.44, 22.46, 22.49, 22.52, 22.55, 22.58, 22.61, 22.63, 22.66, 22.69, 22.72, 22.75, 22.78, 22.8, 22.83, 22.86, 22.89, 22.92, 22.95, 22.97, 23.0, 23.03, 23.06, 23.09, 23.12, 23.14, 23.17, 23.2, 23.23, 23.26, 23.29, 23.31, 23.34, 23.37, 23.4, 23.43, 23.46, 23.48, 23.51, 23.54, 23.57, 23.6, 23.63, 23.65, 23.68, 23.71, 23.74, 23.77, 23.79, 23.82, 23.85, 23.88, 23.91, 23.94, 23.96, 23.99, 24.02 };


    }
}
