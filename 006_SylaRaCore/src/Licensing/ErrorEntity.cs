/*
 * Serializable error holding an identifier and message; IsReference keeps shared instances as
 * references.
 */
using System.Runtime.Serialization;

namespace SylaRa.Core.Licensing
{
    [DataContract(IsReference = true)]
    public class ErrorEntity
    {
        [DataMember]
        public string Identifier { get; set; }
        [DataMember]
        public string Message { get; set; }
    }
}
