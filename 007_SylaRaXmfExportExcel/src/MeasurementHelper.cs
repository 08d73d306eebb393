/*
 * Collects the distinct value names of the given items, skipping excluded names. It groups them by
 * significance from the highest enum value to the lowest and sorts them within each group. For
 * example, Zeta and Alpha at significance 2 and Beta at 1 give Alpha, Zeta, Beta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.Export.Excel
{
    public class MeasurementHelper
    {
        public static IEnumerable<string> GetSortedValueNames(IEnumerable<IMeasurementItem> list, params string[] excludes)
        {
            // Significance
            var values = Enum.GetValues(typeof(MeasurementValueSignificance))
                             .Cast<int>();
            // Creates one bucket per significance value, highest first, and the buckets are later
            // concatenated in that order.
            var names = values.OrderByDescending(v => v).ToDictionary(value => value, value => new List<string>());
            var alreadyadded = new List<string>();

            // Items to sort
            foreach (var item in list)
            {
                foreach (var value in item.Values)
                {
                    // Add if not contained and not in excludes
                    if (alreadyadded.Contains(value.Name) || excludes.Contains(value.Name))
                    {
                        continue;
                    }
                    // A name's bucket comes from its first occurrence, and later duplicates are
                    // skipped. A significance value with no enum member has no bucket, so this
                    // indexer throws.
                    names[(int)value.Significance].Add(value.Name);
                    alreadyadded.Add(value.Name);
                }
            }

            foreach (var value in names)
            {
                // Each bucket is sorted with the default string comparer.
                value.Value.Sort();
            }

            var result = new List<string>();
            foreach (var value in names)
            {
                result.AddRange(value.Value);
            }

            return result;
        }
    }
}
