/*
 * Splits a string into lines and returns its first line. When any parameter is given, it instead
 * returns every later line, each followed by Environment.NewLine.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Text;

namespace SylaRa.WpfCore.Converters {

    /// <summary>
    /// Returns the first line of a string. When a parameter is given, all lines after the first are returned instead.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class FirstLineConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            
            var inputStr = value as string;

            // Null, empty or non-string input returns null in both modes.
            if (string.IsNullOrEmpty(inputStr))
                return null;

            var returnRest = parameter != null;
            // With the Windows newline, CRLF is matched as a single break before CR or LF alone,
            // so "a\r\nb" gives "a" and "b".
            var arr = inputStr.Split(new[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.None);

            if (!returnRest)
                return arr.FirstOrDefault();

            var sb = new StringBuilder();

            // Starts at 1 to skip the first line, so a one-line input yields an empty string.
            for(var i = 1; i < arr.Length; i++)
            {
                sb.Append(arr[i] + Environment.NewLine);
            }

            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }

        public FirstLineConverter()
        {
        }
    }
}
