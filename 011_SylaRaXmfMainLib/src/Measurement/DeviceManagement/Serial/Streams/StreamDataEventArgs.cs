using System;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Serial.Streams
{
    /// <summary>
    ///     Event arguments for the connection data received event.
    /// </summary>
    public class StreamDataEventArgs
    {
        /// <summary>
        /// Index and Count mark the valid slice of RawBuffer; the rest of the buffer is not data.
        /// </summary>
        public int Index { get; set; }
        public int Count { get; set; }

        /// <summary>
        ///     Holds the data that was received with the data received event.
        /// </summary>
        public byte[] RawBuffer { get; private set; }

        /// <summary>
        /// Copies the valid slice; call this during the event if the bytes are needed later,
        /// because the buffer is overwritten by the next read. Count 0 gives an empty array.
        /// </summary>
        public byte[] CopyData()
        {
            var result = new byte[Count];
            Array.Copy(RawBuffer, Index, result, 0, Count);

            return result;
        }

        /// <summary>
        ///     Initializes a connection data received event arguments object.
        /// </summary>
        public StreamDataEventArgs(byte[] buffer, int index, int count)
        {
            Index = index;
            Count = count;
            RawBuffer = buffer;
        }
    }
}
