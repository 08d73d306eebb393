using System;
using System.Globalization;

namespace SylaRa.Core.Extensions
{
    /// <summary>
    /// Helper class to extend the <see cref="string"/> type.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returned by FormatSafe when the format string is null.
        /// </summary>
        private const string _nullFormat = "<null>";

        #region Object.ToString(IFormatProvider)
        /// <summary>
        /// Gets a culture-invariant string representation of a formatted object.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        /// <returns>The culture-invariant string representation of the object.</returns>
        public static string FormatInvariant(this string format, params object[] args)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // A null args array or a placeholder without a matching argument throws from
            // string.Format.
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Gets a culture-invariant string representation of a formatted object with handling if the culture raises errors.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        /// <returns>The culture-invariant string representation of the object, or <paramref name="format"/> if <paramref name="format"/> is null or the culture raises a <see cref="ArgumentException"/> or <see cref="FormatException"/> .</returns>
        public static string FormatSafe(this string format, params object[] args)
        {
            if (format == null)
            {
                return _nullFormat;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (ArgumentException)
            {
                // Returns the unformatted template, so callers such as logging still get readable
                // text.
                return format;
            }
            catch (FormatException)
            {
                return format;
            }
        }
        #endregion

        #region string.TrimStart(string) / string.TrimEnd(string)
        /// <summary>
        /// Removes all leading occurrences of the specified string.
        /// </summary>
        /// <param name="value">The string to trim.</param>
        /// <param name="trimString">The string to remove from the start.</param>
        /// <returns>The trimmed string.</returns>
        public static string TrimStart(this string value, string trimString)
        {
            // An empty trim string would otherwise loop forever, since every string starts and
            // ends with it.
            if (string.IsNullOrEmpty(trimString))
            {
                return value;
            }
            string result = value;
            // Culture-sensitive comparison; a null value throws here. For example
            // "xxab".TrimStart("x") gives "ab".
            while (result.StartsWith(trimString))
            {
                result = result.Substring(trimString.Length);
            }
            return result;
        }

        /// <summary>
        /// Removes all trailing occurrences of the specified string.
        /// </summary>
        /// <param name="value">The string to trim.</param>
        /// <param name="trimString">The string to remove from the end.</param>
        /// <returns>The trimmed string.</returns>
        public static string TrimEnd(this string value, string trimString)
        {
            if (string.IsNullOrEmpty(trimString))
            {
                return value;
            }
            string result = value;
            // For example "1.0.0".TrimEnd(".0") gives "1", removing each trailing occurrence.
            while (result.EndsWith(trimString))
            {
                result = result.Substring(0, result.Length - trimString.Length);
            }
            return result;
        }
        #endregion

        #region int.ToString(IFormatProvider)
        /// <summary>
        /// Gets a culture-invariant string representation of a <see cref="int"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The culture-invariant string representation of the object.</returns>
        public static string ToStringInvariant(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region long.ToString(IFormatProvider)
        /// <summary>
        /// Gets a culture-invariant string representation of a <see cref="long"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The culture-invariant string representation of the object.</returns>
        public static string ToStringInvariant(this long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region string.Equals(Ordinal)
        /// <summary>
        /// Determines whether two strings are equal using an ordinal comparison.
        /// </summary>
        /// <param name="first">First string</param>
        /// <param name="second">Second string</param>
        /// <returns><see langword="true" />, if equals.</returns>
        public static bool EqualsOrdinal(this string first, string second)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }

            // A null second argument returns false rather than throwing.
            return first.Equals(second, StringComparison.Ordinal);
        }
        #endregion

        #region string.StartsWith(Ordinal)
        /// <summary>
        /// Determines whether this instance of string begins the specified value.
        /// </summary>
        /// <param name="source">The source of StartsWith is used.</param>
        /// <param name="value">The value.</param>
        /// <returns><see langword="true" />, if begins.</returns>
        public static bool StartsWithOrdinal(this string source, string value)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Ordinal comparison, so results do not depend on the current culture; a null value
            // throws.
            return source.StartsWith(value, StringComparison.Ordinal);
        }
        #endregion

        #region string.EndsWith(Ordinal)
        /// <summary>
        /// Determines whether this instance of string ends with the specified value.
        /// </summary>
        /// <param name="source">The source of EndsWith is used.</param>
        /// <param name="value">The value.</param>
        /// <returns><see langword="true" />, if ends.</returns>
        public static bool EndsWithOrdinal(this string source, string value)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            return source.EndsWith(value, StringComparison.Ordinal);
        }
        #endregion

        #region string.ToUtf8ByteArray
        /// <summary>
        /// Converts the specified string to a UTF-8 byte array.
        /// </summary>
        /// <param name="source">The string to convert.</param>
        /// <returns>All text as an array of bytes.</returns>
        public static byte[] ToUtf8ByteArray(this string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Encoded without a byte order mark.
            return System.Text.Encoding.UTF8.GetBytes(source);
        }
        #endregion

        #region string.GetFirstLine
        /// <summary>
        /// Gets the first line from source or null.
        /// </summary>
        /// <param name="source">The string to get the first line from.</param>
        /// <returns>The first line or null.</returns>
        public static string GetFirstLine(this string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            int cr = source.IndexOf("\r", StringComparison.InvariantCultureIgnoreCase);
            int nl = source.IndexOf("\n", StringComparison.InvariantCultureIgnoreCase);
            // Uses the earlier of CR and LF; a CR without any LF counts too, so "a\rb" yields "a".
            int index = cr >= 0 && (cr < nl || nl < 0) ? cr : nl >= 0 ? nl : -1;

            // Returns null rather than the whole text when no line break is found, including for
            // single-line input.
            return index >= 0 ? source.Substring(0, index) : null;
        }

        /// <summary>
        /// Gets a source sting with skipped first I\L.
        /// </summary>
        /// <param name="source">The string to skip first I\L.</param>
        /// <returns>A string with skipped first I\L.</returns>
        public static string SkipFirstLine(this string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            int cr = source.IndexOf("\r", StringComparison.InvariantCultureIgnoreCase);
            int nl = source.IndexOf("\n", StringComparison.InvariantCultureIgnoreCase);
            // Same break search as GetFirstLine, so both methods split at the same position.
            int index = cr >= 0 && (cr < nl || nl < 0) ? cr : nl >= 0 ? nl : -1;

            // The substring keeps the break character; TrimStart with an empty array trims
            // whitespace, which removes the CR and LF too.
            return index < 0 ? null : source.Substring(index).TrimStart(new char[] { });
        }
        #endregion

        #region GetHash
        /// <summary>
        /// Calculates the hash sum from <see cref="string"/> (MD5).
        /// </summary>
        /// <param name="input">Source string <see cref="string"/> .</param>
        /// <returns>Hash sum value <see cref="string"/> .</returns>
        public static string GetMd5Hash(this string input)
        {
            using (System.Security.Cryptography.MD5 cryptoProvider =
                System.Security.Cryptography.MD5.Create())
            {
                return GetHash(input, cryptoProvider);
            }
        }

        /// <summary>
        /// Calculates the hash sum from <see cref="string"/> (SHA512).
        /// </summary>
        /// <param name="input">Source string <see cref="string"/> .</param>
        /// <returns>Hash sum value <see cref="string"/> .</returns>
        public static string GetSHA512Hash(this string input)
        {
            using (System.Security.Cryptography.SHA512 cryptoProvider =
                System.Security.Cryptography.SHA512.Create())
            {
                return GetHash(input, cryptoProvider);
            }
        }

        /// <summary>
        /// Calculates the hash sum from <see cref="string"/> (RIPEMD160).
        /// </summary>
        /// <param name="input">Source string <see cref="string"/> .</param>
        /// <returns>Hash sum value <see cref="string"/> .</returns>
        public static string GetRIPEMD160Hash(this string input)
        {
            using (System.Security.Cryptography.RIPEMD160 cryptoProvider =
                System.Security.Cryptography.RIPEMD160.Create())
            {
                return GetHash(input, cryptoProvider);
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and returns uppercase hex, two characters per byte; MD5 gives 32
        /// characters and SHA512 gives 128.
        /// </summary>
        private static string GetHash(this string input,
            System.Security.Cryptography.HashAlgorithm hashAlgorithm)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            byte[] sourceBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] hash = hashAlgorithm.ComputeHash(sourceBytes);

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (byte b in hash)
            {
                // X2 pads to two digits, so byte 10 becomes "0A" and the length stays fixed.
                builder.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }
        #endregion
    }
}
