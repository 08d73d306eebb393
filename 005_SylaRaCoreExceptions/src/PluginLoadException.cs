using System;
using System.Runtime.Serialization;

namespace SylaRa.Core.Exceptions
{
    /// <summary>
    ///     Represents the exception that is thrown when plugins cannot be loaded.
    /// </summary>
    [Serializable]
    public class PluginLoadException : ExpectedException
    {
        public PluginLoadException(string message)
            : base(message)
        {
        }

        public PluginLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, needed because the type is [Serializable].
        /// </summary>
        protected PluginLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
