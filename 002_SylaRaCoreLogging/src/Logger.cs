/*
 * Wraps the device handler with one method per log type, makes dispatch public and builds messages
 * from error codes, exceptions and caller positions before passing them on. Because it is also a
 * device, it can be registered in another handler and then forwards what it receives to its own
 * devices. Message building goes through FormatSafe, so a format string that String.Format rejects
 * is logged as raw text instead of throwing. Disposal unregisters and disposes every attached
 * device, once.
 */
using System;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging.Devices;

namespace SylaRa.Core.Logging {
    public class Logger : LogDeviceHandler, ILogDevice, IDisposable {
        #region Members

        /// <summary>
        /// Gate for Advanced messages; while false they are dropped before reaching any device.
        /// </summary>
        bool _advancedLogging;

        bool _disposed;

        #endregion

        #region Properties

        public bool AdvancedLogging {
            get { return _advancedLogging; }

            set {
                // When the value changes, only one of the two calls passes the check: false to
                // true logs after the assignment, true to false logs before it; setting true again
                // logs twice, and setting false again logs nothing.
                Advanced("Changed advanced logging to {0}".FormatInvariant(value));
                _advancedLogging = value;
                Advanced("Changed advanced logging to {0}".FormatInvariant(value));
            }
        }

        #endregion

        #region Public functions

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hides the protected base method to make dispatch public; this signature also fulfils
        /// ILogDevice.Log when the logger is attached to another handler.
        /// </summary>
        public new void Log(LogTypes type, String message) {
            base.Log(type, message);
        }

        public new void Log(LogTypes type, String[] message) {
            base.Log(type, message);
        }

        public void Debug(String message) {
        }

        public void Advanced(String message) {
            if (AdvancedLogging) {
                Log(LogTypes.Advanced, message);
            }
        }

        public void Advanced(String[] message) {
            if (AdvancedLogging) {
                Log(LogTypes.Advanced, message);
            }
        }

        public void Error(String message) {
            Log(LogTypes.Error, message);
        }

        public void Error(ErrorCode code, params object[] values) {
            LogWithErrorCode(LogTypes.Error, code, values);
        }

        public void ErrorWithException(Exception exception, ErrorCode code, params object[] values) {
            LogWithErrorCodeAndException(LogTypes.Error, exception, code, values);
        }

        public void Warning(String message) {
            Log(LogTypes.Warning, message);
        }

        public void Warning(ErrorCode code, params object[] values) {
            LogWithErrorCode(LogTypes.Warning, code, values);
        }

        public void Command(String message) {
            Log(LogTypes.Command, message);
        }

        public String Exception(Exception exception, String message, String file, int line, string callerName) {
            var string1 = String.Empty;
            // Walks the inner-exception chain from outer to inner, adding one line per level with
            // its type and message.
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException) {
                string1 += FormatSafe("Inner Exception: {1}: {2}{0}", Environment.NewLine, inner.GetType(), inner.Message);
            }
            var message2 = !String.IsNullOrEmpty(message) ? FormatSafe("{0} - ", message) : message;
            message2 = FormatSafe("{6}{1}: {2} ({3}:{4}:{5}){0}{7}{8}",
                Environment.NewLine, exception.GetType(), exception.Message, file, line, callerName, message2, string1, exception.StackTrace);
            Log(LogTypes.Exception, message2);
            // The composed text is returned as well as logged, so the caller can reuse it.
            return message2;
        }

        public void ExceptionPrevent(String message, String file, int line, String callerName) {
            Log(LogTypes.ExceptionPrevent, FormatSafe("{0} ({1}:{2}:{3})", message, file, line, callerName));
        }

        public void Info(String message) {
            Log(LogTypes.Info, message);
        }

        /// <summary>
        /// values become format arguments; Raw("{0}") with no values makes String.Format throw a
        /// FormatException inside FormatSafe, so "{0}" is logged unchanged.
        /// </summary>
        public void Raw(String message, params object[] values) {
            Log(LogTypes.Raw, FormatSafe(message, values));
        }
        #endregion

        #region Protected Section

        protected virtual void Dispose(Boolean disposing) {
            lock (this) {
                // The flag makes repeated Dispose calls dispose the attached devices only once.
                if (!_disposed) {
                    DisposeAllLogDevices();
                    _disposed = true;
                }
            }
        }

        #endregion

        #region Private functions

        static string AddErrorCode(string message, ErrorCode errorCode) {
            if (errorCode == null) {
                return message;
            }
            // Appends the code in parentheses: "Disk full" with code 7 becomes "Disk full (7)".
            return FormatSafe("{0} ({1})", message, errorCode.Code);
        }

        /// <summary>
        /// Formats with the invariant culture; a null format yields "&lt;null&gt;", and a format
        /// that String.Format rejects, such as one with unmatched braces or an index beyond args,
        /// is returned unformatted.
        /// </summary>
        static string FormatSafe(string format, params object[] args) {
            if (format == null) {
                return "<null>";
            }
            try {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
            } catch (ArgumentException) {
                return format;
            } catch (System.FormatException) {
                return format;
            }
        }

        void LogWithErrorCode(LogTypes logType, ErrorCode code, params object[] values) {
            var message = code.Text;
            // Formatting runs only when values are given, so code text with literal braces stays
            // intact when no values are passed.
            if (values != null && values.Length > 0)
                message = FormatSafe(message, values);

            message = AddErrorCode(message, code);
            Log(logType, message);
        }

        void LogWithErrorCodeAndException(LogTypes logType, Exception exception, ErrorCode code, params object[] values) {
            var message = code.Text;
            if (values != null && values.Length > 0)
                message = FormatSafe(message, values);

            message = AddErrorCode(message, code);

            var string1 = String.Empty;
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException) {
                string1 += FormatSafe("Inner Exception: {1}: {2}{0}", Environment.NewLine, inner.GetType(), inner.Message);
            }

            var message2 = !String.IsNullOrEmpty(message) ? FormatSafe(" - {0}", message) : message;
            message2 = FormatSafe("{1}: {2} {3}{0}{4}{5}",
                                  Environment.NewLine, exception.GetType(), exception.Message, message2, string1, exception.StackTrace);
            // The logged text is the coded message on its own line, then the exception type and
            // text with the coded message repeated after " - ", then the inner exceptions and the
            // stack trace.
            Log(logType, message + Environment.NewLine + message2);
        }

        #endregion
    }
}
