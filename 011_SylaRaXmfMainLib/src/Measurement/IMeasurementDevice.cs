/*
 * Describes a device by name, connection type and status, with a settable connected flag and
 * change notification.
 */
using SylaRa.Xmf.MainLib.Measurement.DeviceManagement;

namespace SylaRa.Xmf.MainLib.Measurement
{
    public interface IMeasurementDevice:System.ComponentModel.INotifyPropertyChanged
    {
        string Name { get; }

        ConnectionType Connection { get; }

        bool Connected { get; set; }

        DeviceStatus Status { get; }
    }
}
