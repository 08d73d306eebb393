/*
 * Builds the row order for the summary tables. It takes each distinct value name across the items,
 * minus the excluded names, groups the names by significance and sorts them within each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.Export.Text.Helper
{
    public class MeasurementHelper
    {
        public static IEnumerable<string> GetSortedValueNames(IEnumerable<IMeasurementItem> list, params string[] excludes)
        {
            var allSignificances = Enum.GetValues(typeof(MeasurementValueSignificance)).Cast<int>();
            // One bucket is created per significance, from highest to lowest, and the buckets are
            // concatenated in the dictionary's enumeration order. A name keeps the significance of
            // its first occurrence, since later occurrences are skipped.
            var lists = allSignificances.OrderByDescending(v => v).ToDictionary(value => value, value => new List<string>());
            var added = new List<string>();
            foreach (var measurementItem in list)
            {
                foreach (var measurementValue in measurementItem.Values)
                {
                    if (added.Contains(measurementValue.Name) || excludes.Contains(measurementValue.Name))
                        continue;

                    lists[(int)measurementValue.Significance].Add(measurementValue.Name);
                    added.Add(measurementValue.Name);
                }
            }

            foreach (var keyValuePair in lists)
            {
                keyValuePair.Value.Sort();
            }

            var valueNames = new List<string>();
            foreach (var keyValuePair in lists)
            {
                valueNames.AddRange(keyValuePair.Value);
            }

            return valueNames;
        }
    }
}
