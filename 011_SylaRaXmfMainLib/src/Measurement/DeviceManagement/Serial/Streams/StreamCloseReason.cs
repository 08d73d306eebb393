namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Serial.Streams
{
    /// <summary>
    /// This enum provides the possible reasons for a connection (or rather a stream)
    /// to close.
    /// </summary>
    public enum StreamCloseReason
    {
        /// <summary>
        /// The closing reason is not known
        /// </summary>
        Unexpected,
        /// <summary>
        /// The connection was closed by the handler 
        /// </summary>
        Closed,
        /// <summary>
        /// The connection was closed because of disposal of the handler.
        /// </summary>
        Disposed,
        /// <summary>
        /// The connection was closed by the remote end.
        /// </summary>
        RemoteClosed,
        /// <summary>
        /// The connection cannot be established.
        /// </summary>
        CannotConnect
    }
}
