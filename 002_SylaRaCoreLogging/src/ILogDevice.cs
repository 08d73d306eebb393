/*
 * Contract for a disposable destination that receives typed log messages.
 */
using System;

namespace SylaRa.Core.Logging {
    public interface ILogDevice : IDisposable {
        void Log(LogTypes type, String message);
    }
}
