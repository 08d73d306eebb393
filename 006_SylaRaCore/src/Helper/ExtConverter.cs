/*
 * Formats a long as text in any radix from 2 to 62, using digits, then upper-case, then lower-case
 * letters.
 */
using System;
using System.Globalization;

namespace SylaRa.Core.Helper
{
    public static class ExtConverter
    {
        public static string DecimalToArbitrarySystem(this long decimalNumber, int radix)
        {
            const int BitsInLong = 64;
            const string Digits = "0123456789" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "abcdefghijklmnopqrstuvwxyz";

            if (radix < 2 || radix > Digits.Length)
            {
                throw new ArgumentException("The radix must be >= 2 and <= " + Digits.Length.ToString(CultureInfo.InvariantCulture));
            }

            if (decimalNumber == 0)
            {
                return "0";
            }

            int index = BitsInLong - 1;
            long currentNumber = Math.Abs(decimalNumber);
            char[] charArray = new char[BitsInLong];

            // Digits are produced least significant first and written from the end of the buffer
            // backwards; for 255 in radix 16, 255 % 16 = 15 gives F, then 15 % 16 = 15 gives F,
            // leaving FF. Sixty-four slots fit any magnitude even in radix 2.
            while (currentNumber != 0)
            {
                var remainder = (int)(currentNumber % radix);
                charArray[index--] = Digits[remainder];
                currentNumber /= radix;
            }

            string result = new String(charArray, index + 1, BitsInLong - index - 1);
            if (decimalNumber < 0)
            {
                result = "-" + result;
            }

            return result;
        }
    }
}
