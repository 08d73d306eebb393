/*
 * Exception for a broken core contract, deriving from UnexpectedException.
 * CoreAssert.IsArgumentNotNull creates it through Activator with a single message string, and that
 * argument binds to the string constructor.
 */
using System;
using System.Runtime.Serialization;

namespace SylaRa.Core.Exceptions
{
    /// <summary>
    ///     Represents the assertion of essential components in core framework.
    /// </summary>
    [Serializable]
    public class CoreContractException : UnexpectedException
    {
        public CoreContractException()
        {
        }

        public CoreContractException(string message) : base(message)
        {
        }

        /// <summary>
        /// A null inner exception yields the fixed text "unknown exception message" instead of
        /// reading innerException.Message.
        /// </summary>
        public CoreContractException(Exception innerException)
            : base(innerException == null ? "unknown exception message" : innerException.Message, innerException)
        {
        }

        public CoreContractException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CoreContractException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
