using System;
using System.Collections.Generic;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement
{
    /// <summary>
    /// This is the basic interface for all device listeners. A device listener is the device managers view on the
    /// available devices.
    /// </summary>
    public interface IDeviceListener:IDisposable
    {
        /// <summary>
        /// This event is raised whenever the list of devices is changed
        /// </summary>
        event Action DeviceListChanged;
        /// <summary>
        /// Snapshot of the known devices; read it again after DeviceListChanged.
        /// </summary>
        IEnumerable<IAutoDevice> Devices { get; }
        /// <summary>
        /// Begins listening for devices; DeviceListChanged is raised from then on.
        /// </summary>
        void Start();
    }
}
