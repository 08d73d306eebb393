using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using InTheHand.Net.Sockets;
using SylaRa.Core.Extensions;
using SylaRa.Core.Helper;
using SylaRa.Core.Logging;
using SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Bluetooth;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement
{
    /// <summary>
    /// Lists the paired Bluetooth devices through 32feet, at Start and then every 10 seconds, and
    /// raises DeviceListChanged with the devices that came and went since the last scan. The event
    /// is raised on the thread that called Start when it has a synchronization context (the UI).
    /// </summary>
    public class DefaultDeviceListener : IDeviceListener
    {
        private readonly object _lockObject = new object();
        private List<IAutoDevice> _devices = new List<IAutoDevice>();
        private SynchronizationContext _context;
        private Timer _scanTimer;
        private bool _bluetoothMissingLogged;

        public DefaultDeviceListener()
        {
            ConnectedDevices = Enumerable.Empty<IAutoDevice>();
            DisconnectedDevices = Enumerable.Empty<IAutoDevice>();
        }

        public event Action DeviceListChanged;

        public IEnumerable<IAutoDevice> Devices
        {
            get
            {
                lock (_lockObject)
                {
                    return _devices.ToList();
                }
            }
        }

        /// <summary>
        /// Devices added since the previous DeviceListChanged.
        /// </summary>
        public IEnumerable<IAutoDevice> ConnectedDevices { get; private set; }

        /// <summary>
        /// Devices gone since the previous DeviceListChanged.
        /// </summary>
        public IEnumerable<IAutoDevice> DisconnectedDevices { get; private set; }

        public void Start()
        {
            _context = SynchronizationContext.Current;
            Scan(false);
            _scanTimer = new Timer(state => Scan(true), null, 10000, 10000);
        }

        public void Dispose()
        {
            if (_scanTimer != null)
            {
                _scanTimer.Dispose();
                _scanTimer = null;
            }

            lock (_lockObject)
            {
                _devices.ForEach(device => device.Dispose());
                _devices.Clear();
            }
        }

        private void Scan(bool fromTimer)
        {
            List<IAutoDevice> paired = GetPairedDevices();
            IEnumerable<IAutoDevice> added, removed, same;

            lock (_lockObject)
            {
                _devices.CompareChanges(paired, out added, out removed, out same);
                added = added.ToList();
                removed = removed.ToList();

                if (!added.Any() && !removed.Any())
                {
                    return;
                }

                // Known devices keep their instance, so handlers attached to them stay valid.
                _devices = _devices.Except(removed).Concat(added).ToList();
            }

            if (fromTimer && _context != null)
            {
                _context.Post(state => RaiseDeviceListChanged(added, removed), null);
            }
            else
            {
                RaiseDeviceListChanged(added, removed);
            }
        }

        private void RaiseDeviceListChanged(IEnumerable<IAutoDevice> added, IEnumerable<IAutoDevice> removed)
        {
            ConnectedDevices = added;
            DisconnectedDevices = removed;

            var handler = DeviceListChanged;
            if (handler != null)
            {
                handler();
            }
        }

        private List<IAutoDevice> GetPairedDevices()
        {
            try
            {
                using (var client = new BluetoothClient())
                {
                    return client.PairedDevices.Select(info => (IAutoDevice)new BluetoothDevice(info)).ToList();
                }
            }
            catch (Exception ex)
            {
                // Without a Bluetooth stack or radio no device is listed; this is logged once.
                if (!_bluetoothMissingLogged)
                {
                    _bluetoothMissingLogged = true;
                    Log.Info("Bluetooth is not available, no device is listed: {0}: {1}".FormatInvariant(ex.GetType(), ex.Message));
                }

                return new List<IAutoDevice>();
            }
        }
    }
}
