/*
 * Every member passes its arguments unchanged to one shared Logger, which is built when the Log
 * type is first used. Devices and AdvancedLogging set by any caller therefore apply to every later
 * entry. The caller-info parameters of Exception and ExceptionPrevent are filled in by the
 * compiler at each call site, so callers leave them out.
 */
using System;
using System.Runtime.CompilerServices;

namespace SylaRa.Core.Logging {
    /// <summary>
    /// The program's log: a static facade over one <see cref="Logger"/>. Exception and
    /// ExceptionPrevent fill in the caller's file, line and member.
    /// </summary>
    public static class Log {
        /// <summary>
        /// Default for AddLogDevice, so a device added without a filter receives entries of every
        /// type.
        /// </summary>
        public const LogTypes AllLogTypes = LogTypes.All;

        /// <summary>
        /// Static readonly, so this single instance cannot be replaced once the type is
        /// initialized.
        /// </summary>
        static readonly Logger Logger = new Logger();

        public static bool AdvancedLogging {
            get { return Logger.AdvancedLogging; }
            set { Logger.AdvancedLogging = value; }
        }

        public static void AddLogDevice(ILogDevice device, LogTypes logTypes = AllLogTypes) {
            Logger.AddLogDevice(device, logTypes);
        }

        public static void DisposeAllLogDevices() {
            Logger.DisposeAllLogDevices();
        }

        public static void Debug(String message) {
            Logger.Debug(message);
        }

        public static void Info(String message) {
            Logger.Info(message);
        }

        public static void Warning(String message) {
            Logger.Warning(message);
        }

        public static void Warning(ErrorCode code, params object[] values) {
            Logger.Warning(code, values);
        }

        public static void Error(String message) {
            Logger.Error(message);
        }

        public static void Error(ErrorCode code, params object[] values) {
            Logger.Error(code, values);
        }

        public static void ErrorWithException(Exception exception, ErrorCode code, params object[] values) {
            Logger.ErrorWithException(exception, code, values);
        }

        /// <summary>
        /// Passing file, line or callerName explicitly replaces the compiler's values; the returned
        /// string is whatever Logger.Exception returns.
        /// </summary>
        public static String Exception(Exception exception, String message = null, [CallerFilePath] String file = "",
                                       [CallerLineNumber] int line = 0, [CallerMemberName] String callerName = "") {
            return Logger.Exception(exception, message, file, line, callerName);
        }

        public static void ExceptionPrevent(String message, [CallerFilePath] String file = "",
                                            [CallerLineNumber] int line = 0, [CallerMemberName] String callerName = "") {
            Logger.ExceptionPrevent(message, file, line, callerName);
        }

        public static void Command(String message) {
            Logger.Command(message);
        }

        /// <summary>
        /// The values go on to Logger.Raw with the message; a call with no values passes an empty
        /// array, not null.
        /// </summary>
        public static void Raw(String message, params object[] values) {
            Logger.Raw(message, values);
        }

        public static void Advanced(String message) {
            Logger.Advanced(message);
        }

        public static void Advanced(String[] message) {
            Logger.Advanced(message);
        }
    }
}
