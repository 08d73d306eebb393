/*
 * Lists the stages a measurement run passes through, plus cancellation and the case where no
 * device connected.
 */
using System;

namespace SylaRa.Xmf.MainLib.Measurement
{
    [Serializable]
    public enum MeasurementState
    {
        Pending,
        Initializing,
        ScanningDevices,
        AttachingDevices,
        Monitoring,
        Measuring,
        Processing,
        Finishing,
        Done,
        Canceling,
        NoneConnected
    }
}
