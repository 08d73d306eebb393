/*
 * Defines log categories as single bits so a device's mask can combine them; UserInteraction is an
 * alias of Command, and AllErroneous and All are predefined combinations.
 */
using System;

namespace SylaRa.Core.Logging {
    [Serializable]
    [Flags]
    public enum LogTypes {
        Raw = 1 << 0,
        Info = 1 << 1,
        Warning = 1 << 2,
        Error = 1 << 3,
        Exception = 1 << 4,
        ExceptionPrevent = 1 << 5,
        Debug = 1 << 6,
        Command = 1 << 7,

        Advanced = 1 << 8,
        Fatal = 1 << 9,
        UserInteraction = Command,

        AllErroneous = Error | Exception | ExceptionPrevent | Warning,
        All = Raw | Info | Warning | Error | Exception | ExceptionPrevent | Debug | Command | Advanced | Fatal
    }
}
