using System;
using System.Diagnostics;
using System.Globalization;
using JetBrains.Annotations;

namespace SylaRa.Core.Exceptions
{
    /// <summary>
    ///     This class is used to detect underlying problems with core library.
    /// </summary>
    public static class CoreAssert
    {
        /// <summary>
        /// Builds one line per exception in the InnerException chain, indented two spaces per level
        /// and tagged with its depth. Example: an InvalidOperationException wrapping an IOException
        /// gives "System.InvalidOperationException (L0): ..." then "  System.IO.IOException (L1):
        /// ...". A null exception returns null, not an empty string.
        /// </summary>
        public static string ToReadableString(this Exception exception)
        {
            if (exception == null) return null;

            var message = string.Empty;
            var currentException = exception;
            var level = 0;
            while (currentException != null)
            {
                // Each entry begins with a newline so entries can simply be appended. The extra
                // newline before the first entry is stripped at the end.
                message += string.Format(CultureInfo.InvariantCulture, "{0}{1}{2} (L{3}): {4}", Environment.NewLine,
                    new string(' ', level * 2), currentException.GetType(), level, currentException.Message);

                // Only the single InnerException chain is followed. The loop ends when it reaches
                // null.
                currentException = currentException.InnerException;
                level++;
            }

            // Removes the newline placed before the level-0 entry. That entry has no indent, so
            // nothing else is trimmed.
            return message.TrimStart();
        }

        /// <summary>
        ///     Checks the specifed value that it should be true.
        /// </summary>
        /// <typeparam name="TException">
        ///     Type of the exception that should be
        ///     thrown in the case of validation failure.
        /// </typeparam>
        /// <param name="value">
        ///     The value to be checked.
        /// </param>
        /// <param name="arguments">
        ///     The arguments of exception to be constructed in the
        ///     case of validation failure.
        /// </param>
        [ContractAnnotation("value:false => halt")]
        public static void IsTrue<TException>(bool value, params object[] arguments)
            where TException : Exception
        {
            CheckAndThrow<TException>(value, arguments);
        }

        /// <summary>
        ///     Checks the specifed value that it must be false.
        /// </summary>
        /// <typeparam name="TException">
        ///     Type of the exception that should be
        ///     thrown in the case of validation failure.
        /// </typeparam>
        /// <param name="value">
        ///     The value to be checked.
        /// </param>
        /// <param name="arguments">
        ///     The arguments of exception to be constructed in the
        ///     case of validation failure.
        /// </param>
        [ContractAnnotation("value:true => halt")]
        public static void IsFalse<TException>(bool value, params object[] arguments)
            where TException : Exception
        {
            // The value is inverted so that true means the check fails.
            CheckAndThrow<TException>(!value, arguments);
        }

        /// <summary>
        ///     Checks the specifed value that it should be null.
        /// </summary>
        /// <typeparam name="TException">
        ///     Type of the exception that should be
        ///     thrown in the case of validation failure.
        /// </typeparam>
        /// <param name="value">
        ///     The value to be checked.
        /// </param>
        /// <param name="arguments">
        ///     The arguments of exception to be constructed in the
        ///     case of validation failure.
        /// </param>
        [ContractAnnotation("value:notnull => halt")]
        public static void IsNull<TException>(object value, params object[] arguments)
            where TException : Exception
        {
            CheckAndThrow<TException>(value == null, arguments);
        }

        /// <summary>
        ///     Checks the specifed string that it should be null or empty.
        /// </summary>
        /// <typeparam name="TException">
        ///     Type of the exception that should be
        ///     thrown in the case of validation failure.
        /// </typeparam>
        /// <param name="value">
        ///     The value to be checked.
        /// </param>
        /// <param name="arguments">
        ///     The arguments of exception to be constructed in the
        ///     case of validation failure.
        /// </param>
        public static void IsNullOrEmpty<TException>(string value, params object[] arguments)
            where TException : Exception
        {
            CheckAndThrow<TException>(string.IsNullOrEmpty(value), arguments);
        }

        /// <summary>
        ///     Checks the specifed string that it should not be null or empty.
        /// </summary>
        /// <typeparam name="TException">
        ///     Type of the exception that should be
        ///     thrown in the case of validation failure.
        /// </typeparam>
        /// <param name="value">
        ///     The value to be checked.
        /// </param>
        /// <param name="arguments">
        ///     The arguments of exception to be constructed in the
        ///     case of validation failure.
        /// </param>
        [ContractAnnotation("value:null => halt")]
        public static void IsNotNullOrEmpty<TException>(string value, params object[] arguments)
            where TException : Exception
        {
            CheckAndThrow<TException>(!string.IsNullOrEmpty(value), arguments);
        }

        /// <summary>
        ///     Checks the specifed string that it should not be null or white space.
        /// </summary>
        /// <typeparam name="TException">
        ///     Type of the exception that should be
        ///     thrown in the case of validation failure.
        /// </typeparam>
        /// <param name="value">
        ///     The value to be checked.
        /// </param>
        /// <param name="arguments">
        ///     The arguments of exception to be constructed in the
        ///     case of validation failure.
        /// </param>
        [ContractAnnotation("value:null => halt")]
        public static void IsNotNullOrWhiteSpace<TException>(string value, params object[] arguments)
            where TException : Exception
        {
            CheckAndThrow<TException>(!string.IsNullOrWhiteSpace(value), arguments);
        }

        /// <summary>
        ///     Checks the specifed value that it should not be null.
        /// </summary>
        /// <typeparam name="TException">
        ///     Type of the exception that should be
        ///     thrown in the case of validation failure.
        /// </typeparam>
        /// <param name="value">
        ///     The value to be checked.
        /// </param>
        /// <param name="arguments">
        ///     The arguments of exception to be constructed in the
        ///     case of validation failure.
        /// </param>
        [ContractAnnotation("value:null => halt")]
        public static void IsNotNull<TException>(object value, params object[] arguments)
            where TException : Exception
        {
            CheckAndThrow<TException>(value != null, arguments);
        }

        /// <summary>
        ///     Creates a new exception of type TException.
        /// </summary>
        /// <typeparam name="TException">
        ///     Type of the exception that should be
        ///     thrown in the case of validation failure.
        /// </typeparam>
        /// <param name="arguments">
        ///     The arguments to be used for creation of
        ///     the new exception.
        /// </param>
        /// <returns>Created exception.</returns>
        public static TException CreateException<TException>(params object[] arguments)
            where TException : Exception
        {
            // The constructor is chosen at runtime from the count and types of the arguments. If
            // no public constructor fits, a MissingMethodException is thrown instead of
            // TException. An exception thrown inside the constructor arrives wrapped in a
            // TargetInvocationException.
            return (TException) Activator.CreateInstance(typeof (TException), arguments);
        }

        [ContractAnnotation("value:null => halt")]
        public static void IsArgumentNotNull(object value, string argumentName, string message = null)
        {
            // The message is the only constructor argument, so CoreContractException is built
            // through its string constructor.
            CheckAndThrow<CoreContractException>(value != null,
                message ?? string.Format(CultureInfo.InvariantCulture, "Argument {0} was null", argumentName));
        }

        [ContractAnnotation("value:null => halt")]
        public static void IsArgumentNotNull<TException>(object value, string argumentName, string message = null)
            where TException : Exception
        {
            // TException needs a public constructor taking a single string.
            CheckAndThrow<TException>(value != null,
                message ?? string.Format(CultureInfo.InvariantCulture, "Argument {0} was null", argumentName));
        }

        /// <summary>
        /// Without DEBUG, calls to this method are removed, along with evaluation of their
        /// arguments. Side effects in the condition then never run.
        /// </summary>
        [Conditional("DEBUG")]
        [ContractAnnotation("value:false => halt")]
        public static void DebugAssert<TException>(bool value, string message = null)
            where TException : Exception
        {
            // The message is passed as a single constructor argument; without one the
            // parameterless constructor is used, since a lone null fits several constructors.
            CheckAndThrow<TException>(value, message == null ? new object[0] : new object[] { message });
        }

        [ContractAnnotation("value:false => halt")]
        public static void Assert<TException>(bool value, string message = null)
            where TException : Exception
        {
            // The same check as DebugAssert, but it stays in every build.
            CheckAndThrow<TException>(value, message == null ? new object[0] : new object[] { message });
        }

        [ContractAnnotation("=> halt")]
        private static void Throw<TException>(params object[] arguments)
            where TException : Exception
        {
            throw CreateException<TException>(arguments);
        }

        /// <summary>
        /// A value of true means the check passed. Every public check funnels through here.
        /// </summary>
        private static void CheckAndThrow<TException>(bool value, params object[] arguments)
            where TException : Exception
        {
            // Throw always throws, so nothing after this line runs on failure.
            if (value == false) Throw<TException>(arguments);
        }
    }
}
