using System;
using System.Collections.Generic;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.MainLib.Measurement
{
    /// <summary>
    /// Carries the measurement items imported from one batch of received data.
    /// </summary>
    public class MeasurementEventArgs : EventArgs
    {
        public MeasurementEventArgs(ICollection<IMeasurementItem> measurementItems)
        {
            MeasurementItems = measurementItems;
        }

        /// <summary>
        /// The imported items; may be null when the importer gave none.
        /// </summary>
        public ICollection<IMeasurementItem> MeasurementItems { get; private set; }
    }
}
