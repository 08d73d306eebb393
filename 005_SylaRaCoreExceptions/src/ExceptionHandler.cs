using System;

namespace SylaRa.Core.Exceptions
{
    /// <summary>
    ///     Represents a handler class for critical exceptions.
    /// </summary>
    internal static class ExceptionHandler
    {
        /// <summary>
        ///     Used to check given parameters against null values and throws an exception
        ///     of type ArgumentNullexception if the parameter value is null.
        ///     It is highly recommended to verify your parameters using this method.
        /// </summary>
        /// <param name="objects">A list of objects that should be checked for null values.</param>
        /// <param name="names">Name of parameters corresponding to the object list.</param>
        public static void ThrowArgumentNullExceptionIfNull(object[] objects, string[] names)
        {
            // The names array must be at least as long as objects. Checking stops at the first
            // null, in array order.
            for (var i = 0; i < objects.Length; i++)
            {
                // Only that first null argument is reported, by its matching name.
                if (objects[i] == null) throw new ArgumentNullException(names[i]);
            }
        }
    }
}
