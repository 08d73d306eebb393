/*
 * Holds one response: identifier, typed content, HTTP status code and an optional error entity.
 */
namespace SylaRa.Core.Licensing
{
    public class CommunicationDTO
    {

        public string Identifier { get; set; }

        public string ContentType { get; set; }

        public object Content { get; set; }

        public int HttpStatusCode { get; set; }

        public ErrorEntity Error { get; set; }

    }
}
