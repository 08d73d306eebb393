using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;
using JetBrains.Annotations;
using SylaRa.Core.Configuration;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement
{
    /// <summary>
    /// Controls a device.
    /// </summary>
    internal class DeviceController : IMeasurementDevice, INotifyPropertyChanged
    {
        /// <summary>
        /// The device we are wrapping.
        /// </summary>
        private readonly IAutoDevice _device;

        /// <summary>
        /// The measurement control.
        /// </summary>
        private readonly MeasureModel _measureModel;

        /// <summary>
        /// Flag if we are connected.
        /// </summary>
        private bool _connected;

        /// <summary>
        /// Flag if we have been connected at least once.
        /// </summary>
        private bool _hasBeenConnected;

        /// <summary>
        /// Name of the settings.
        /// </summary>
        private string _settingsName;

        /// <summary>
        /// Gets the status of the device either from the controller, or from the device.
        /// </summary>
        public DeviceStatus Status
        {
            get
            {
                if (!_connected)
                {
                    // if not connected from the controller we are nothing
                    return DeviceStatus.Disconnected;
                }

                if (_device.Status == DeviceStatus.Connected)
                {
                    // device has succesfully connected
                    return _device.Status;
                }

                if (!_hasBeenConnected)
                {
                    // if it has never succesfully connected, we are unavailable
                    return DeviceStatus.Unavailable;
                }

                // otherwise report what the device itself says
                return _device.Status;
            }
            set
            {
            }
        }

        /// <summary>
        /// Disconnects and removes the controller.
        /// </summary>
        public void Remove()
        {
            // Cleared before disposing so the Disconnected event that disposal may raise does not
            // start a reconnect. Bypasses the Connected setter, so the saved wish stays unchanged.
            _connected = false;

            _device.Dispose();
        }

        /// <summary>
        /// Initial c'tor.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="measureModel"></param>
        public DeviceController(IAutoDevice device, MeasureModel measureModel)
        {
            // Starts true so Status passes through the device's own state until the first
            // unexpected drop.
            _hasBeenConnected = true;

            _device = device;
            _measureModel = measureModel;
            _device.StateChanged += DeviceOnStateChanged;

            // Must be set before Connected is assigned, because the setter writes this settings
            // key.
            _settingsName = "ConnectionFlag" + device.Name;

            // Assigned through the property so a saved true persists and triggers a connect. A
            // saved false matches the default and only raises PropertyChanged.
            Connected = _measureModel.Core.Settings.GetBoolean(_settingsName, SettingsScope.User);
        }

        /// <summary>
        /// Fires when the state on a device has been changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="deviceStatusEventArgs"></param>
        private void DeviceOnStateChanged(object sender, DeviceStatusEventArgs deviceStatusEventArgs)
        {
            OnPropertyChanged("Status");

            Log.Advanced("State of device '{0}' changed: {1}".FormatInvariant(_device.Name, _device.Status.ToString()));

            if (_device.Status == DeviceStatus.Connected)
            {
                _hasBeenConnected = true;
            }

            // A drop while the user still wants the link means an unexpected loss. Status reports
            // Unavailable until the device connects again, and a reconnect is attempted.
            if (_device.Status == DeviceStatus.Disconnected && _connected)
            {
                // not available
                _hasBeenConnected = false;

                CheckConnect();
            }
        }


        /// <summary>
        /// Checks if we need to connect.
        /// </summary>
        private void CheckConnect()
        {
            // Serializes connect checks coming from the setter and from device state events.
            lock (_device)
            {
                if (Connected)
                {
                    // Relies on the DeviceStatus order: only statuses below Connecting start a
                    // connect, so an attempt already under way is not repeated.
                    if (_device.Status < DeviceStatus.Connecting)
                    {
                        _device.Connect();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string Name                    { get { return _device.Name; } }

        /// <summary>
        /// Gets the connection type.
        /// </summary>
        public ConnectionType Connection      { get { return _device.Connection; } }

        /// <summary>
        /// Get/sets if the device should be connected or not.
        /// </summary>
        public bool Connected
        {
            get { return _connected;}
            set
            {
                if (_connected != value)
                {
                    // Updated before CheckConnect and Dispose, which both depend on the new value.
                    _connected = value;

                    _measureModel.Core.Settings.SetBoolean(_settingsName, value, SettingsScope.User);

                    CheckConnect();

                    if (!_connected)
                    {
                        // not available
                        _hasBeenConnected = true;

                        _device.Dispose();
                    }
                }

                // Raised even when the value did not change.
                OnPropertyChanged();
            }
        }
        
        #region Overrides of Object

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((DeviceController) obj);
        }

        /// <summary>
        /// Controllers are equal when they wrap the same device, matching GetHashCode.
        /// </summary>
        protected bool Equals(DeviceController deviceController)
        {
            return Equals(_device, deviceController._device);
        }

        public override int GetHashCode()
        {
            return _device != null
                       ? _device.GetHashCode()
                       : 0;
        }

        #endregion

        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// Fires when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper to fire the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Local copy keeps the null check valid if a handler unsubscribes before the call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
