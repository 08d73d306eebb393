/*
 * Abstract root of the core exception hierarchy. Every constructor is protected, so only
 * subclasses such as ExpectedException and UnexpectedException can build it, forwarding their
 * arguments here and then on to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SylaRa.Core.Exceptions
{
    /// <summary>
    ///     Represents the exception thrown by core components.
    /// </summary>
    [Serializable]
    public abstract class CoreException : Exception
    {
        protected CoreException()
        {
        }

        protected CoreException(string message) : base(message)
        {
        }

        /// <summary>
        /// Takes the inner exception's message as its own, or a fixed text when the inner exception
        /// is null.
        /// </summary>
        protected CoreException(Exception innerException)
            : base(innerException == null ? "unknown exception message" : innerException.Message, innerException)
        {
        }

        protected CoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
