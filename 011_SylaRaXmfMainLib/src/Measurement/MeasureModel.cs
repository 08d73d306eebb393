/*
 * Tracks the measurement devices reported by a default device listener and mirrors them into a
 * Devices collection of DeviceController wrappers. It derives a single MeasurementState from that
 * list and from a count of measurements in progress. The listener's DeviceListChanged event drives
 * HandleDeviceListChange, which hooks each new device's DataAvailable, DataReceived and
 * StateChanged events; those handlers adjust the counter and call RefreshState. Completed data
 * goes through an importer chosen by ImportTypeDetector, and the result is passed on through
 * OnDataReceived. A registered simulation command feeds stored resource data down the same
 * DataReceived path.
 */
namespace SylaRa.Xmf.MainLib.Measurement
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using SylaRa.Core.Commands;
    using SylaRa.Core.Extensions;
    using SylaRa.Core.Logging;
    using SylaRa.Core.Models;
    using SylaRa.Xmf.Entities;
    using SylaRa.Xmf.Entities.Import;
    using SylaRa.Xmf.MainLib.Import.Detectors;
    using SylaRa.Xmf.MainLib.Measurement.DeviceManagement;

    public class MeasureModel : NotifyBaseModel
    {
        /// <summary>
        /// Source of connect and disconnect notifications, and also the object that every lock in
        /// this class takes, so counter updates, device list changes and state evaluation run one
        /// at a time.
        /// </summary>
        private readonly DefaultDeviceListener _defaultDeviceListener = new DefaultDeviceListener();

        /// <summary>
        /// Number of measurements that have signalled DataAvailable but not yet DataReceived; any
        /// nonzero value makes RefreshState report Measuring.
        /// </summary>
        private long _ongoingMeasurements;

        private MeasurementState _measurementState;

        public MeasureModel(IBaseModel parent)
            : base(parent)
        {
            var startSimulationCommand = new DelegateCommand(ExecuteStartSimulationCommand);
            // Registered under a string name, so callers reach the simulation through the command
            // registry with a resource name as the parameter.
            Core.Commands.RegisterCommand("XMF.Measure.StartSimulation", startSimulationCommand);
            this.Devices = new ObservableCollection<IMeasurementDevice>();
            // Devices is still empty and the counter is zero here, so the initial state is
            // ScanningDevices.
            this.RefreshState();

            var dl = _defaultDeviceListener;
            // Subscribing before Start lets change notifications raised while the listener starts
            // reach the handler.
            dl.DeviceListChanged += this.HandleDeviceListChange;
            dl.Start();
        }

        public event EventHandler<MeasurementEventArgs> OnDataReceived;

        public MeasurementState MeasurementState
        {
            get
            {
                return _measurementState;
            }

            private set
            {
                // Logs and raises PropertyChanged on every assignment, even when the value is
                // unchanged, and RefreshState assigns on every call.
                Log.Advanced("Change MeasureModel.MeasurementState from {0} to {1}".FormatInvariant(_measurementState, value));
                _measurementState = value;
                this.OnPropertyChanged("MeasurementState");
            }
        }

        public string LastDevice
        {
            get { return null; }

            private set
            {
                this.OnPropertyChanged("LastDevice");
            }
        }

        public ObservableCollection<IMeasurementDevice> Devices { get; private set; }

        public override void Destroy(DestroyReason reason, string details)
        {
            var dl = _defaultDeviceListener;
            // Disposing the listener stops further device list notifications to this model.
            dl.Dispose();
        }

        private void DeviceConnect(bool connected)
        {
            lock (_defaultDeviceListener)
            {
            }

            RefreshState();
        }

        /// <devdoc>
        ///     This method attaches and detaches event handlers to devices when they come and go.
        ///     We use Add and Remove because we cannot update the Devices collection if this is not done on the GUI thread.
        /// </devdoc>
        private void HandleDeviceListChange()
        {
            lock (_defaultDeviceListener)
            {
                // Disconnected devices are handled first: detaching their handlers stops them from
                // touching the counter or the state.
                foreach (var iAutoDevice in _defaultDeviceListener.DisconnectedDevices)
                {
                    iAutoDevice.DataReceived -= this.DataReceived;
                    iAutoDevice.DataAvailable -= this.DataAvailable;
                    iAutoDevice.StateChanged -= this.DeviceStateChange;
                    // The new controller serves only as a lookup key; both the Equals check below
                    // and Collection.Remove depend on DeviceController equality to find the
                    // existing wrapper for the same device.
                    var deviceController = new DeviceController(iAutoDevice, this);
                    foreach (var d in this.Devices)
                    {
                        if (d.Equals(deviceController))
                        {
                            var debug = d as DeviceController;
                            // Lets the matching existing wrapper run its own teardown before it is
                            // taken out of the list.
                            debug?.Remove();
                        }
                    }

                    this.Devices.Remove(deviceController);
                }

                foreach (var iAutoDevice in _defaultDeviceListener.ConnectedDevices)
                {
                    iAutoDevice.DataAvailable += this.DataAvailable;
                    iAutoDevice.DataReceived += this.DataReceived;
                    iAutoDevice.StateChanged += this.DeviceStateChange;
                    // Each connected device gets its own wrapper in Devices, and RefreshState
                    // checks those wrappers for Connected status.
                    this.Devices.Add(new DeviceController(iAutoDevice, this));
                }
            }

            RefreshState();
        }

        /// <devdoc>
        ///     We need to refresh the GUI each time the state of a device is changed
        /// </devdoc>
        private void DeviceStateChange(object sender, DeviceStatusEventArgs deviceStatusEventArgs)
        {
            RefreshState();
        }

        /// <devdoc>
        ///     This happens when a measurement has been started
        /// </devdoc>
        private void DataAvailable(object sender, DeviceEventArgs deviceEventArgs)
        {
            lock (_defaultDeviceListener)
            {
                // A device starting a measurement moves the count from 0 to 1, so the next
                // RefreshState reports Measuring.
                _ongoingMeasurements++;
                Log.Advanced("Ongoing measurements: {0}".FormatInvariant(_ongoingMeasurements));
            }

            RefreshState();
        }

        /// <devdoc>
        ///     This happens when the measurement has completed
        /// </devdoc>
        private void DataReceived(object sender, DataEventArgs dataEventArgs)
        {
            lock (_defaultDeviceListener)
            {
                _ongoingMeasurements--;
                Log.Advanced("Ongoing measurements: {0}".FormatInvariant(_ongoingMeasurements));
            }

            RefreshState();

            // The delegate is copied once so a handler removed on another thread between the null
            // check and the call cannot cause a null invocation.
            var onDataReceived = this.OnDataReceived;
            if (onDataReceived == null)
            {
                // With no subscribers the import is skipped, but the counter and state have
                // already been updated above.
                Log.Advanced("OnDataReceived is empty, exiting.");
                return;
            }

            var importTypeDetector = new ImportTypeDetector();
            var importerType = importTypeDetector.GetImporterType(dataEventArgs.Data);
            Log.Advanced("Import detector selected {0}".FormatInvariant(importerType));
            // Created through the type's parameterless constructor; a type that does not implement
            // IImporter yields null, and the data is then dropped without raising the event.
            var importer = Activator.CreateInstance(importerType) as IImporter;
            Log.Advanced("Import instance created: {0}".FormatInvariant(importer != null ? importer.GetType().ToString() : "null"));
            if (importer != null)
            {
                var errorList = new List<string>();
                ICollection<IMeasurementItem> result = importer.Import(dataEventArgs.Data, errorList);
                // Subscribers receive the imported items, with the device as sender, or the model
                // itself for simulated data.
                onDataReceived(sender, new MeasurementEventArgs(result));
            }
        }

        /// <devdoc>
        ///     Sets the Measuring state if a measurement is occurring, sets the Monitoring state if a device is connected,
        ///     sets NoneConnected if devices are known but none is connected, and ScanningDevices if there are no devices
        /// </devdoc>
        private void RefreshState()
        {
            lock (_defaultDeviceListener)
            {
                Log.Advanced("MeasureModel.RefreshState with {0} ongoing measurements".FormatInvariant(_ongoingMeasurements));
                // Checks run from most to least specific: with one measurement running and two
                // devices connected the result is Measuring, and with none running, one Connected
                // device gives Monitoring.
                if (_ongoingMeasurements != 0)
                {
                    this.MeasurementState = MeasurementState.Measuring;
                }
                else if (Devices.Any(device => device.Status == DeviceStatus.Connected))
                {
                    this.MeasurementState = MeasurementState.Monitoring;
                }
                else if (Devices.Count > 0)
                {
                    this.MeasurementState = MeasurementState.NoneConnected;
                }
                else
                {
                    this.MeasurementState = MeasurementState.ScanningDevices;
                }
            }
        }

        private void ExecuteStartSimulationCommand(object context)
        {
            // The command parameter names a SimulatorData resource; a parameter that is not a
            // string is ignored.
            var s = context as string;
            if (s == null)
            {
                return;
            }

            string xml;
            try {
                xml = SimulatorData.ResourceManager.GetString(s);
            } catch (ArgumentException e) {
                // Any lookup failure is logged and the simulation is abandoned before the counter
                // is touched.
                Log.Exception(e, null);
                return;
            } catch (InvalidOperationException e) {
                Log.Exception(e, null);
                return;
            } catch (System.Resources.MissingManifestResourceException e) {
                Log.Exception(e, null);
                return;
            } catch (System.Resources.MissingSatelliteAssemblyException e) {
                Log.Exception(e, null);
                return;
            }
            if (string.IsNullOrEmpty(xml)) {
                return;
            }

            lock (_defaultDeviceListener)
            {
                // Balances the decrement in DataReceived: the count goes from 0 to 1 and back to
                // 0. Without this step it would reach -1, which is nonzero and would make
                // RefreshState report Measuring.
                _ongoingMeasurements++;
            }

            DataReceived(this, new DataEventArgs(xml));
        }
    }
}
