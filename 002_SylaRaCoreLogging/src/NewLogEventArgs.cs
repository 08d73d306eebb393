/*
 * Event data carrying one log message and its type, both fixed by the constructor.
 */
using System;

namespace SylaRa.Core.Logging {
    public class NewLogEventArgs : EventArgs {
        public NewLogEventArgs(LogTypes logType, String message) {
            LogType = logType;
            Message = message;
        }

        public LogTypes LogType { get; private set; }

        public String Message { get; private set; }
    }
}
