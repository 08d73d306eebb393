/*
 * Represents one discovered Bluetooth device and streams its text output to listeners. Connect
 * creates a client and starts a BackgroundWorker whose Work method connects to the device's
 * serial-port service, reads lines until the stream ends and feeds them to a DataRagman. The
 * DataRagman raises DataAvailable when a start marker arrives and DataReceived with each complete
 * batch. Work, Cleanup and Dispose share _client and _streamReader, and clearing _client lets
 * Connect start again. Each Status change is reported through StateChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Bluetooth
{
    internal class BluetoothDevice : IAutoDevice
    {
        private readonly BluetoothDeviceInfo _info;
        private BluetoothClient _client;
        private BackgroundWorker _backgroundWorker;
        private DeviceStatus _status;
        private StreamReader _streamReader;
        private readonly DataRagman _dataRagman;

        /// <summary>
        /// Identifier is a new GUID per instance, so two objects built from the same device get
        /// different identifiers.
        /// </summary>
        internal BluetoothDevice(BluetoothDeviceInfo device)
        {
            Name = device.DeviceName;
            _info = device;
            Identifier = Guid.NewGuid().ToString();
            Status = DeviceStatus.Unavailable;

            Log.Advanced("New bluetooth device: {0}, {1}, {2}".FormatInvariant(Name, Identifier, Status));

            // The ragman's events are re-raised as this device's events, on the thread that calls
            // Feed, which is the worker thread in Work.
            _dataRagman = new DataRagman();
            _dataRagman.OnBatch += FireDataReceived;
            _dataRagman.OnDataFed += FireDataAvailable;
        }

        private void FireDataAvailable()
        {
            Log.Advanced("Data is available: {0}, {1}".FormatInvariant(Name, Identifier));
            var handler = DataAvailable;
            if (handler != null) handler(this, new DeviceEventArgs());
        }

        public string Name { get; private set; }

        public string Identifier { get; private set; }

        public ConnectionType Connection
        {
            get { return ConnectionType.Bluetooth; }
        }

        public DeviceStatus Status
        {
            get { return _status; }
            private set
            {
                // Repeating the current status raises no event, so listeners only see real
                // transitions.
                if (Equals(value, _status)) return;

                var more = _status;
                _status = value;
                var handler = StateChanged;
                // The arguments are the new status followed by the previous one.
                if (handler != null) handler(this, new DeviceStatusEventArgs(_status, more));
            }
        }

        public bool IsAvailable
        {
            get
            {
                _info.Refresh();
                // 32feet 4 keeps no last-seen time; the device counts as available while it is
                // connected.
                return _info.Connected;
            }
        }

        public void Connect()
        {
            // The lock makes the null check and creation of _client one step, so two Connect calls
            // start at most one worker.
            lock (_info)
            {
                // ReSharper disable once PossibleUnintendedReferenceComparison
                if (_client != null) return;
                _client = new BluetoothClient();
            }

            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += Work;
            _backgroundWorker.RunWorkerCompleted += Complete;

            // The client is handed to Work as its argument, so Work keeps using it even if _client
            // is cleared meanwhile.
            _backgroundWorker.RunWorkerAsync(_client);
        }

        private void Complete(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            _backgroundWorker.Dispose();
            // Passing through Available before Unavailable raises StateChanged twice when the
            // worker finishes.
            Status = DeviceStatus.Available;
            Status = DeviceStatus.Unavailable;
            Console.WriteLine("Device stream closed");
        }

        private void Cleanup()
        {
            lock (Name)
            {
                try
                {
                    // Each object is taken out of its field before disposal, so a repeated Cleanup
                    // finds null and does nothing.
                    var client = _client;
                    _client = null;

                    if (client != null) client.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }

                try
                {
                    var stream = _streamReader;
                    _streamReader = null;

                    if (stream != null) stream.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        internal void Available()
        {
        }

        private void Work(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            var client = doWorkEventArgs.Argument as BluetoothClient;

            // Status changes here run on the worker thread, so StateChanged handlers are called
            // there too.
            Status = DeviceStatus.Connecting;

            StreamReader byteStream = null;

            try
            {
                // A failure to connect reaches the outer catch; a failure while reading reaches
                // the inner one.
                client.Connect(_info.DeviceAddress, BluetoothService.SerialPort);

                try
                {
                    Status = DeviceStatus.Connected;

                    var stream = client.GetStream();

                    byteStream = new StreamReader(stream);
                    _streamReader = byteStream;

                    while (!_streamReader.EndOfStream)
                    {
                        // ReadLine strips the line break, so one is added back for the ragman,
                        // which splits on '\n'.
                        FeedTheRagman(byteStream.ReadLine() + System.Environment.NewLine);
                    }
                }
                catch
                {
                    Log.Info("Device '{0}' has beed disconnected.".FormatInvariant(_info.DeviceName));
                    // After a read failure the device is marked Disconnected, and control falls
                    // through to the Cleanup after the outer try.
                    Status = DeviceStatus.Disconnected;
                }
            }
            catch
            {
                Cleanup();
                Log.Info("Unable to connect to device '{0}'.".FormatInvariant(_info.DeviceName));
                Status = DeviceStatus.Unavailable;
                // The five-second sleep keeps the worker running before Complete reports its
                // transitions.
                System.Threading.Thread.Sleep(5000);
                return;
            }

            Cleanup();
        }

        private void FeedTheRagman(string readLine)
        {
            _dataRagman.Feed(readLine);
        }

        private void FireDataReceived(object sender, DataEventArgs dataEventArgs)
        {
            Log.Advanced("Data has been read: {0}, {1}".FormatInvariant(Name, Identifier));
            var handler = DataReceived;
            if (handler != null) handler(this, dataEventArgs);
        }

        public event EventHandler<DeviceStatusEventArgs> StateChanged;
        public event EventHandler<DeviceEventArgs> DataAvailable;
        public event EventHandler<DataEventArgs> DataReceived;

        protected bool Equals(BluetoothDevice other)
        {
            // Devices are equal when name and Bluetooth address match; the random Identifier is
            // ignored.
            return string.Equals(Name, other.Name) && _info.DeviceAddress.Equals(other._info.DeviceAddress);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((BluetoothDevice) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same two parts Equals compares, so equal devices hash alike;
                // unchecked lets the multiplication wrap.
                return ((Name != null ? Name.GetHashCode() : 0)*397) ^
                       (_info.DeviceAddress != null ? _info.DeviceAddress.GetHashCode() : 0);
            }
        }

        public void Dispose()
        {
            lock (Name)
            {
                var client = _client;

                if (client != null) client.Dispose();

                _client = null;

                // Clearing _client lets a later Connect start a new connection.
                Status = DeviceStatus.Disconnected;
            }
        }
    }
}
