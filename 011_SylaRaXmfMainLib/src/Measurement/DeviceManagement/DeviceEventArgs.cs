using System;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement
{
    /// <summary>
    /// Raised with DataAvailable: a device has started to send a measurement.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries one complete batch of text received from a device.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; private set; }
    }

    /// <summary>
    /// Carries the new and the previous status of a device.
    /// </summary>
    public class DeviceStatusEventArgs : EventArgs
    {
        public DeviceStatusEventArgs(DeviceStatus newStatus, DeviceStatus oldStatus)
        {
            NewStatus = newStatus;
            OldStatus = oldStatus;
        }

        public DeviceStatus NewStatus { get; private set; }

        public DeviceStatus OldStatus { get; private set; }
    }
}
