using System.Collections.Generic;

namespace SylaRa.Core.Extensions
{
    /// <summary>
    /// Helper class to extend the <see cref="Dictionary{TKey,TValue}"/> type.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Gets the value of a key or the given default value if the key is missing.
        /// </summary>
        /// <param name="dictionary">The dictionary to read.</param>
        /// <param name="key">The key to look up.</param>
        /// <param name="defaultValue">The value returned for a missing key.</param>
        /// <returns>The stored value or <paramref name="defaultValue"/>.</returns>
        public static string TryGetValue(this Dictionary<string, string> dictionary, string key, string defaultValue = null)
        {
            string value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
