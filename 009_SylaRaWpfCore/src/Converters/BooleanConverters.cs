/*
 * Two boolean-to-Visibility converters that differ only in what the off state produces: Hidden
 * keeps the element's layout space, while Collapsed removes it. Passing any converter parameter
 * inverts the input, so the element shows when the value is false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SylaRa.WpfCore.Converters {
	
    /// <summary>
    /// Boolean to visibility converter. When true => Visible otherwise => Hidden
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityHiddenConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var isParam = parameter != null;
            
            // XOR with the parameter flag does the inversion: for example, true with a parameter
            // gives false and so Hidden. A value that is not a bool is never shown, whatever the
            // parameter.
            var isHidden = value is bool && ((bool)value ^ isParam);

            return isHidden ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }

    /// <summary>
    /// Boolean to visibility converter. When true => Visible otherwise => Collapsed
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter {
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var isParam = parameter != null;
            
            // Same rule as above: with a parameter, false gives Visible and true gives Collapsed;
            // null or a non-bool value always gives Collapsed.
            var isVisible = value is bool && ((bool)value ^ isParam);

            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Both converters are one-way only.
            return null;
        }
    }
}
