/*
 * Selects whether a device is reached over Bluetooth or a serial line.
 */
namespace SylaRa.Xmf.MainLib.Measurement
{
    public enum ConnectionType
    {
        Bluetooth = 0,
        Serial = 1
    }
}
