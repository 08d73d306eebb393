using System;

namespace SylaRa.Core.Logging.Devices {
    /// <summary>
    /// Writes each entry to the console, behind its type.
    /// </summary>
    public class ConsoleLogDevice : ILogDevice {
        public void Log(LogTypes type, String message) {
            Console.WriteLine("[{0}] {1}", LogConstants.LogTypeStrings[type], message);
        }

        public void Dispose() {
        }
    }
}
