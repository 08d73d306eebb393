using System;

namespace SylaRa.Core.Logging.Devices {
    /// <summary>
    /// Passes every entry on to the inner device and raises NewLog for the entries whose type is
    /// one of the NotificationTypes.
    /// </summary>
    public class StatisticsLogDevice : ILogDevice {
        private readonly ILogDevice _innerDevice;

        public StatisticsLogDevice(ILogDevice innerDevice) {
            _innerDevice = innerDevice;
        }

        public LogTypes NotificationTypes { get; set; }

        public event EventHandler<NewLogEventArgs> NewLog;

        public void Log(LogTypes type, String message) {
            _innerDevice.Log(type, message);

            var handler = NewLog;
            if (handler != null && (NotificationTypes & type) != 0) {
                handler(this, new NewLogEventArgs(type, message));
            }
        }

        public void Dispose() {
            _innerDevice.Dispose();
        }
    }
}
