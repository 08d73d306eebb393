/*
 * Shows an element only when the bound value is a non-empty string; any converter parameter
 * inverts this.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SylaRa.WpfCore.Converters {
	
    /// <summary>
    /// String to visibility converter. When string is null or empty => Collapsed otherwise => Visible
    /// </summary>
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class EmptyStringToVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var isParam = parameter != null;
            
            // When isVisible is true the result is Collapsed. For example, null without a
            // parameter gives true and so Collapsed, and a non-string value counts as empty.
            var isVisible = string.IsNullOrEmpty(value as string) ^ isParam;

            return isVisible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
