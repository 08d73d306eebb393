/*
 * Keeps a set of log devices, each with a mask of the log types it accepts, and sends each message
 * to every matching device under one lock. Adding or removing devices is refused while a dispatch
 * runs. A device that throws is skipped for the rest of the dispatch, its failure is logged to the
 * other devices, and it is removed once the outermost dispatch ends. Handlers that are also
 * devices can be nested, and additions that would form a cycle are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SylaRa.Core.Extensions;

namespace SylaRa.Core.Logging {
    public class LogDeviceHandler {
        /// <summary>
        /// Guards the device map and the logging flag; C# locks are reentrant, so the nested calls
        /// to AddLogDevice, RemoveLogDevice and Log made while holding it do not block.
        /// </summary>
        private readonly object _lockobject = new object();

        /// <summary>
        /// True while a dispatch loop runs; add and remove throw while it is set, because changing
        /// the dictionary during its enumeration would break the loop.
        /// </summary>
        private bool _isLogging;

        /// <summary>
        /// Devices that threw during the current dispatch; shared by nested Log calls and emptied
        /// only by the outermost one.
        /// </summary>
        private readonly List<ILogDevice> _devicesToRemove = new List<ILogDevice>();

        protected void Log(LogTypes type, String[] message) {
            // Joins the lines with newlines, so ["a","b"] goes out as one two-line message.
            Log(type, String.Join(Environment.NewLine, message));
        }

        /// <summary>
        /// Maps each device to the LogTypes mask it receives; adding the same device twice keeps
        /// the first mask.
        /// </summary>
        private readonly Dictionary<ILogDevice, LogTypes> _logDevices = new Dictionary<ILogDevice, LogTypes>();

        public void AddLogDevice(ILogDevice device, LogTypes logflags = LogTypes.All) {
            if (device == null) {
                throw new ArgumentNullException("device");
            }

            lock (_lockobject) {{
                // Check for recursion
                var logDeviceHandler = device as LogDeviceHandler;
                // Example: if A already holds B as a device, adding A to B fails because
                // A.CheckForLogger(B) finds B among A's devices.
                if (logDeviceHandler != null && logDeviceHandler.CheckForLogger(this)) {
                    throw new InvalidOperationException("Adding log device would lead to recursion.");
                }

                if (_isLogging) {
                    throw new InvalidOperationException("Cannot add ILogDevice while logging!");
                }
                if (!_logDevices.ContainsKey(device)) {
                    _logDevices.Add(device, logflags);
                }
            }}
        }

        /// <summary>
        /// Returns true when the given handler is this one or is reachable through this handler's
        /// devices, descending into every device that is itself a handler.
        /// </summary>
        bool CheckForLogger(LogDeviceHandler logDeviceHandler) {
            if (logDeviceHandler == this) {
                return true;
            }
            foreach (var logDevice in _logDevices.Keys) {
                var logDeviceHandler2 = logDevice as LogDeviceHandler;

                if (logDeviceHandler2 != null) {
                    if (logDeviceHandler2.CheckForLogger(logDeviceHandler)) {
                        return true;
                    }
                }
                if (logDevice == logDeviceHandler) {
                    return true;
                }
            }

            return false;
        }

        public void RemoveLogDevice(ILogDevice device) {
            lock (_lockobject) {
                if (_isLogging) {
                    throw new InvalidOperationException("Cannot remove log device while logging!");
                }
                if (_logDevices.Keys.Contains(device)) {
                    _logDevices.Remove(device);
                }
            }
        }
        public void RemoveAllLogDevices() {
            lock (_lockobject) {
                ILogDevice tempDevice;
                // On an empty dictionary FirstOrDefault yields a default pair whose Key is null,
                // which ends the loop; each pass removes one device, so the next pass sees the
                // next one.
                while ((tempDevice = _logDevices.FirstOrDefault().Key) != null) {
                    RemoveLogDevice(tempDevice);
                }
            }
        }
        public void DisposeAllLogDevices() {
            lock (_lockobject) {
                ILogDevice tempDevice;
                while ((tempDevice = _logDevices.FirstOrDefault().Key) != null) {
                    RemoveLogDevice(tempDevice);
                    // The device is unregistered before its Dispose runs.
                    tempDevice.Dispose();
                }
            }
        }

        /// <summary>
        /// Logs a new message.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="message">The message.</param>
        protected void Log(LogTypes type, String message) {
            lock (_lockobject) {
                // With no devices registered, a ConsoleLogDevice is added so the message still has
                // a destination.
                if (!_logDevices.Any()) {
                    AddLogDevice(new Devices.ConsoleLogDevice());
                }

                // A nested call (a device's failure being logged) shares the outer call's list
                // and leaves the removal to the outer call.
                var outermost = !_isLogging;
                _isLogging = true;
                var devicesToRemove = _devicesToRemove;
                foreach (var logDevice in _logDevices) {
                    if ((logDevice.Key != null) && !devicesToRemove.Contains(logDevice.Key)) {
                        try {
                            // HasFlag needs every bit of type in the mask: a device added with
                            // AllErroneous gets Warning but not Info, and a combined type such as
                            // Error|Info reaches only devices with both bits.
                            if (logDevice.Value.HasFlag(type)) {
                                logDevice.Key.Log(type, message);
                            }
                        } catch (Exception ex) {
                            devicesToRemove.Add(logDevice.Key);
                            // The failure is logged recursively while _isLogging is still true;
                            // the failing device is already in devicesToRemove and is skipped.
                            Log(LogTypes.Exception, "Log device {0} was removed because an exception was thrown. Exception text: {1}".FormatInvariant(
                                logDevice.Key.GetType().Name, ex.ToString()));
                        }
                    }
                }
                if (!outermost) {
                    return;
                }
                // Cleared before the removals, since RemoveLogDevice throws while _isLogging is
                // set.
                _isLogging = false;

                foreach (var dev in devicesToRemove) {
                    RemoveLogDevice(dev);
                }
                devicesToRemove.Clear();
            }
        }
    }
}
