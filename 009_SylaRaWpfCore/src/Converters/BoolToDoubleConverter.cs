/*
 * Maps a boolean binding value to one of two numbers written in the converter parameter as
 * "false,true". For example, the parameter "0.3,1" gives 1 for true and 0.3 for false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SylaRa.WpfCore.Converters {

    /// <summary>
    /// Bool to <see cref="Double"/> converter.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(double))]
    public class BoolToDoubleConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Anything that is not a boxed true, including null, counts as false.
            var boolVal = value is bool && (bool)value;

            // The parameter must contain at least two comma-separated parts, parsed with invariant
            // culture, so decimals use a dot.
            var parts = parameter.ToString().Split(',');
            var doubleOne = System.Convert.ToDouble(parts[0], CultureInfo.InvariantCulture);
            var doubleTwo = System.Convert.ToDouble(parts[1], CultureInfo.InvariantCulture);

            return boolVal ? doubleTwo : doubleOne;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Conversion is one-way only.
            return false;
        }
    }
}
