/*
 * Adapts an existing stream to the read loop: the stream, buffer size and ownership flag are
 * stored at construction and passed through unchanged when Start runs.
 */
using System.IO;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Serial.Streams
{
    public sealed class StreamHandler : BaseStreamHandler
    {
        private readonly Stream _stream;
        private readonly int _bufferSize;
        private readonly bool _dispose;

        public StreamHandler(Stream stream, int bufferSize = 4096, bool dispose = true)
        {
            _stream = stream;
            _bufferSize = bufferSize;
            _dispose = dispose;
        }

        protected override void DoStart()
        {
            DoStart(_stream, _bufferSize, _dispose);
        }

    }
}
