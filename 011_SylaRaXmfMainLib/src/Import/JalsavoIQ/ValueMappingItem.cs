/*
 * Describes how one device key becomes a measurement value: its display name, significance,
 * comparison option, whether it counts toward statistics, and the type GetConvertedValue parses
 * the raw text into.
 */
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.MainLib.Import.JalsavoIQ
{
    using System;

    internal class ValueMappingItem
    {
        public ValueMappingItem(string name, MeasurementValueSignificance significance, CompareOption compareOption, bool statistics, Type targetType)
        {
            Name = name;
            Significance = significance;
            CompareOption = compareOption;
            Statistics = statistics;
            TargetType = targetType;
        }

        public Type TargetType { get; set; }

        public bool Statistics { get; set; }

        public string Name { get; set; }

        public MeasurementValueSignificance Significance { get; set; }

        public CompareOption CompareOption { get; set; }

        /// <summary>
        /// This is optional and not set by the constructor. When it is null, no raw text is treated
        /// as unavailable.
        /// </summary>
        public string[] UnavailableIndicators { get; set; }

    }
}
