/*
 * Carries why a connection ended and the stream it used, which is null if none was ever handed
 * over.
 */
using System.IO;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Serial.Streams
{
    public class StreamCloseEventArgs
    {
        public Stream Stream { get; set; }
        public StreamCloseReason Reason { get; private set; }

        public StreamCloseEventArgs(StreamCloseReason reason, Stream stream)
        {
            Stream = stream;
            Reason = reason;
        }
    }
}
