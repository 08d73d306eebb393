/*
 * Supplies random opaque colors, and solid brushes of them, from one shared Random; each property
 * read builds a new object with alpha fixed at 255.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace SylaRa.WpfCore
{
    /// <summary>
    /// Basic colors
    /// </summary>
    internal static class ColorConstants
    {
        /// <summary>
        /// Shared across calls so every color draws from one sequence.
        /// </summary>
        private static Random _random = new Random();

        /// <summary>
        /// Gets a random color
        /// </summary>
        public static Color RandomColor => new Color
                {
                    A = 255,
                    R = (byte)_random.Next(0, 255),
                    G = (byte)_random.Next(0, 255),
                    B = (byte)_random.Next(0, 255),
                };

        /// <summary>
        /// Gets a random brush
        /// </summary>
        public static Brush RandomBrush => new SolidColorBrush(RandomColor);

    }
}
