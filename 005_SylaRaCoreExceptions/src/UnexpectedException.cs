/*
 * Exception for unusual or unhandled conditions, deriving from CoreException and serving as the
 * base of CoreContractException. Its constructors mirror those of CoreException and pass their
 * arguments straight through.
 */
using System;
using System.Runtime.Serialization;

namespace SylaRa.Core.Exceptions
{
    /// <summary>
    ///     Represents the exception thrown when something unusual, unexpected
    ///     or unhandlable occurred.
    /// </summary>
    [Serializable]
    public class UnexpectedException : CoreException
    {
        public UnexpectedException()
        {
        }

        public UnexpectedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Copies the inner exception's message, or uses "unknown exception message" when given
        /// null, so Message is never read from a null reference.
        /// </summary>
        public UnexpectedException(Exception innerException) :
            base(innerException == null ? "unknown exception message" : innerException.Message, innerException)
        {
        }

        public UnexpectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnexpectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
