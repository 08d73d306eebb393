/*
 * Computes summary statistics over a snapshot of measurement items that MeasurementResultModel
 * passes in. Qualifying values from all items are pooled and grouped by value name. Each group
 * adds one value to each of four new result items. The finished list replaces the previous one,
 * and StatisticsAvailable is then raised even when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.MainLib.Measurement
{
    /// <summary>
    /// Statistics over the measurement results: one item each for Avg, Min, Max and StdDev, holding
    /// a value for every numeric value flagged Statistics. They exist only for two or more
    /// measurements.
    /// </summary>
    public class StatisticsModel
    {
        /// <summary>
        /// Calculate replaces this list with a new one instead of changing it, so a caller that
        /// kept an earlier Statistics reference still sees the older results.
        /// </summary>
        private List<IMeasurementItem> _statistics = new List<IMeasurementItem>();

        /// <summary>
        /// Raised whenever the statistics have been computed again.
        /// </summary>
        public event EventHandler StatisticsAvailable;

        public ICollection<IMeasurementItem> Statistics
        {
            get { return _statistics; }
        }

        internal void Calculate(ICollection<IMeasurementItem> measurementItems)
        {
            var statistics = new List<IMeasurementItem>();

            // This counts items, not values. Two items give all four result items even when no
            // value qualifies, and they then hold no values. With zero or one item the list
            // becomes empty, but the event below still fires.
            if (measurementItems.Count >= 2)
            {
                var avg = new MeasurementItem { Name = "Avg" };
                var min = new MeasurementItem { Name = "Min" };
                var max = new MeasurementItem { Name = "Max" };
                var stdDev = new MeasurementItem { Name = "StdDev" };

                // Grouped by name in the order the names first appear.
                var groups = measurementItems.SelectMany(item => item.Values)
                                             .Where(value => value.Statistics && IsNumber(value.Value))
                                             .GroupBy(value => value.Name);

                foreach (var group in groups)
                {
                    // Every value here is one of the numeric types IsNumber admits, so the culture
                    // does not affect the conversion.
                    var numbers = group.Select(value => Convert.ToDouble(value.Value, CultureInfo.InvariantCulture)).ToList();
                    var average = numbers.Average();
                    // This is the sample deviation, dividing by n - 1. For 2, 4 and 6: the average
                    // is 4, the squares sum to 8, 8 / 2 = 4, and the root is 2. A name found in
                    // only one item gives one number and a deviation of 0, so there is no division
                    // by zero.
                    var deviation = numbers.Count > 1 ? Math.Sqrt(numbers.Sum(n => (n - average) * (n - average)) / (numbers.Count - 1)) : 0.0;
                    // The group's first value gives the name, source name, significance and
                    // compare option to all four results.
                    var first = group.First();

                    avg.AddValue(CreateValue(first, average));
                    min.AddValue(CreateValue(first, numbers.Min()));
                    max.AddValue(CreateValue(first, numbers.Max()));
                    stdDev.AddValue(CreateValue(first, deviation));
                }

                statistics.AddRange(new IMeasurementItem[] { avg, min, max, stdDev });
            }

            _statistics = statistics;

            var handler = StatisticsAvailable;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only these five types count: short, byte, or numbers held as strings are left out of the
        /// statistics.
        /// </summary>
        private static bool IsNumber(object value)
        {
            return value is double || value is float || value is decimal || value is int || value is long;
        }

        private static MeasurementValue CreateValue(IMeasurementValue source, double value)
        {
            // Value keeps the full double, while the display text is rounded to two decimals in
            // the current culture, so 2 shows as "2.00" or "2,00".
            return new MeasurementValue
            {
                Name = source.Name,
                SourceName = source.SourceName,
                Value = value,
                DisplayValue = value.ToString("F2", CultureInfo.CurrentCulture),
                Significance = source.Significance,
                CompareOption = source.CompareOption,
                Statistics = true
            };
        }
    }
}
