using System;
using System.Runtime.Serialization;

namespace SylaRa.Core.Exceptions
{
    /// <summary>
    ///     Represents the exception that can be occurred in system which might not be severe
    ///     enough to crash down host application(s) or might not be handlable yet.
    /// </summary>
    [Serializable]
    public class ExpectedException : CoreException
    {
        public ExpectedException()
        {
        }

        public ExpectedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// A null inner exception gets a fixed placeholder message. Otherwise the inner message is
        /// reused.
        /// </summary>
        public ExpectedException(Exception innerException) :
            base(innerException == null ? "unknown exception message" : innerException.Message, innerException)
        {
        }

        public ExpectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, needed because the type is [Serializable].
        /// </summary>
        protected ExpectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
