using System;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Serial.Streams
{
    /// <summary>
    /// Bidirectional byte link. Disposing it also closes it, and the close is reported through
    /// StreamClosed.
    /// </summary>
    public interface IConnection : IDisposable
    {
        /// <summary>
        /// This event is raised whenever the connection has data available for reading.
        /// </summary>
        event EventHandler<StreamDataEventArgs> DataReceived;

        /// <summary>
        /// This event is raised whenever the connection is closed.
        /// </summary>
        event EventHandler<StreamCloseEventArgs> StreamClosed;

        /// <summary>
        /// This function is called to start listening for data received from the connection.
        /// </summary>
        bool Start();

        /// <summary>
        /// This function is called to close the connection and cease listening to it.
        /// </summary>
        void Close();

        /// <summary>
        /// This function is called to send data through the connection.
        /// </summary>
        /// <param name="data">The data to be sent</param>
        /// <param name="offset">The index of the first byte of the data to use.</param>
        /// <param name="count">The length of the data to be sent</param>
        void Send(byte[] data, int offset, int count);

        /// <summary>
        /// This function is called to send data through the connection.
        /// </summary>
        /// <param name="data">The data to be sent</param>
        void Send(byte[] data);
    }
}
