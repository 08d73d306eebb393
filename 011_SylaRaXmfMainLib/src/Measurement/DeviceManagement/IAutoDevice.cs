using System;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement
{
    /// <summary>
    /// This is the basic interface of any device used in automated measurements.
    /// </summary>
    public interface IAutoDevice:IDisposable
    {
        /// <summary>
        /// The name of the device
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The device's unique identifier 
        /// </summary>
        string Identifier { get; }
        /// <summary>
        /// This is the communication type configured for the device
        /// </summary>
        ConnectionType Connection { get; }
        /// <summary>
        /// Current stage of the connection; changes are reported through StateChanged.
        /// </summary>
        DeviceStatus Status { get; }

        /// <summary>
        /// Starts connecting; the outcome arrives as a status change, not a return value.
        /// </summary>
        void Connect();
        event EventHandler<DeviceStatusEventArgs> StateChanged;
        event EventHandler<DeviceEventArgs> DataAvailable;
        event EventHandler<DataEventArgs> DataReceived;
    }

    /// <summary>
    /// Explicit numbers keep stored or compared values stable; they rise from Unavailable to
    /// Connected.
    /// </summary>
    public enum DeviceStatus
    {
        Unavailable = 0,
        ConnectionFailed =1,
        Disconnected = 2,
        Available = 3,
        Connecting = 4,
        Connected = 5
    }
}
