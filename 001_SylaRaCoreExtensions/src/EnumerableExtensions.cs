using System;
using System.Collections.Generic;

namespace SylaRa.Core.Extensions
{
    /// <summary>
    /// Helper class to extend the <see cref="IEnumerable{T}"/> type.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Performs the action on each element.
        /// </summary>
        /// <param name="source">The elements.</param>
        /// <param name="action">The action to perform.</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
