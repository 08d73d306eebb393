/*
 * Opens a serial port at 9600 baud, 8 data bits, no parity and one stop bit on a background
 * worker, appends incoming text to a shared buffer, and closes the port on request. Start runs the
 * attach worker, whose DoWork creates the port, hooks DataReceived and opens it, handing any
 * failure back as the worker result; the completion handler then records that failure or switches
 * Monitoring on. The buffer and received time share one lock because DataReceived runs on a
 * serial-port thread. Stop and OpenPort coordinate through _opening and _stopping, so a Stop
 * arriving mid-open is deferred and reissued once Open returns.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Logging;

namespace SylaRa.Xmf.MainLib.Measurement
{
    internal class SerialPortMonitor
    {
        /// <summary>
        /// Runs AttachWorkerDoWork off the calling thread; its completion handler then sets
        /// Monitoring or the error fields.
        /// </summary>
        private readonly BackgroundWorker _attachWorker = new BackgroundWorker();
        /// <summary>
        /// Grows by appending each chunk read; nothing in this class trims it.
        /// </summary>
        private string _data = string.Empty;
        private DateTime _lastDataReceived;
        private Exception _lastError;
        private readonly object _lockObject = new object();
        private bool _opening;
        private SerialPort _serialPort;

        /// <summary>
        /// Starts true because no port exists yet; OpenPort and SerialPortDataReceived refuse to
        /// touch the port while it is set.
        /// </summary>
        private bool _serialPortDisposed = true;
        /// <summary>
        /// Set while a Stop is pending, both to reject repeat calls and to let OpenPort reissue a
        /// Stop that arrived during Open.
        /// </summary>
        private bool _stopping;

        public SerialPortMonitor(string portName)
        {
            PortName = portName;
            _attachWorker.WorkerSupportsCancellation = true;
            _attachWorker.DoWork += AttachWorkerDoWork;
            _attachWorker.RunWorkerCompleted += AttachWorkerCompleted;
        }

        public string PortName { get; private set; }

        public string Data
        {
            get
            {
                // Copies the reference under the lock, since SerialPortDataReceived replaces it
                // from another thread.
                string data;
                lock (_lockObject)
                {
                    data = _data;
                }
                return data;
            }
        }

        public DateTime LastDataReceived //Thread-safe
        {
            get
            {
                DateTime data;
                lock (_lockObject)
                {
                    data = _lastDataReceived;
                }
                return data;
            }
        }

        public bool Monitoring { get; set; }

        public bool HasError { get; set; }

        public Exception LastError //Thread-safe
        {
            get
            {
                Exception data;
                lock (_lockObject)
                {
                    data = _lastError;
                }
                return data;
            }
            set
            {
                lock (_lockObject)
                {
                    _lastError = value;
                }
            }
        }

        public void Start() //Attaches to the port.
        {
            // Monitoring stays false until AttachWorkerCompleted sees a successful open, so data
            // arriving in between is dropped.
            Monitoring = false;
            try
            {
                // RunWorkerAsync throws InvalidOperationException when the worker is already busy,
                // such as a second Start before the first attach completes; that is rethrown as
                // UnexpectedException.
                _attachWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException ex)
            {
                throw CoreAssert.CreateException<UnexpectedException>(ex);
            }
        }

        public void SendCommand(string command)
        {
            _serialPort.Write(command);
        }

        private void AttachWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                _serialPort = new SerialPort(PortName)
                              {
                                  BaudRate = 9600,
                                  DataBits = 8,
                                  StopBits = StopBits.One,
                                  Parity = Parity.None
                              };
                _serialPortDisposed = false;
                // A freshly constructed port is not yet open, so this return leaves e.Result null,
                // which the completion handler treats as success.
                if (_serialPort.IsOpen)
                {
                    return;
                }
                _serialPort.DataReceived += SerialPortDataReceived;
                // Failures are returned rather than thrown so AttachWorkerCompleted can record
                // them.
                e.Result = OpenPort();
            }
            catch (ArgumentException exc)
            {
                e.Result = exc;
            }
            catch (IOException exc)
            {
                e.Result = exc;
            }
        }

        private Exception OpenPort()
        {
            if (_serialPortDisposed)
            {
                return CoreAssert.CreateException<UnexpectedException>("Tried to access a disposed serial port.");
            }

            Exception result = null;

            try
            {
                // Tells a concurrent Stop to defer instead of closing a port while Open is still
                // running.
                _opening = true;
                _serialPort.Open();
            }
            catch (ArgumentException exc)
            {
                result = exc;
            }
            catch (IOException exc)
            {
                result = exc;
            }
            catch (InvalidOperationException exc)
            {
                result = exc;
            }
            catch (UnauthorizedAccessException exc)
            {
                result = exc;
            }

            _opening = false;

            // A Stop that arrived during Open only set _stopping and returned; clearing the flag
            // here lets the reissued Stop pass its guard and close the port.
            if (_stopping)
            {
                _stopping = false;
                Stop();
            }

            return result;
        }

        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e) //not GUI Threaded
        {
            if (!Monitoring)
            {
                return;
            }
            if (_serialPortDisposed)
            {
                return;
            }
            // Stays null if the read fails; appending null to a string adds nothing, so only the
            // timestamp changes.
            string tempData = null;

            try
            {
                // The port raising the event, which Stop() may take out of _serialPort meanwhile.
                tempData = ((SerialPort)sender).ReadExisting();
            }
            catch (InvalidOperationException ex)
            {
                HasError = true;
                LastError = ex;
            }

            lock (_lockObject)
            {
                _data += tempData;
                _lastDataReceived = DateTime.Now;
            }
        }

        private void AttachWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) //is Gui Threaded
        {
            var resultEx = e.Result as Exception;

            if (resultEx != null)
            {
                HasError = true;
                LastError = resultEx;
                return;
            }
            //Did we get cancelled.
            Monitoring = !_serialPortDisposed;
        }

        public void Stop() //is Gui Threaded
        {
            // Repeated or re-entrant calls return at once while a stop is already under way.
            if (_stopping)
            {
                return;
            }
            _stopping = true;
            //Fancy to not start attempting to close and terminate if we're in the process of opening.
            if (_opening)
            {
                return; //will come around after the open terminates and get stopped again
            }

            try
            {
                // CancelAsync only sets CancellationPending, which AttachWorkerDoWork does not
                // read, so an attach in progress runs to completion.
                if (_attachWorker.IsBusy)
                {
                    _attachWorker.CancelAsync();
                }
                Monitoring = false;
                // No port was ever created, so there is nothing to close; the flags are reset so a
                // later Stop is not blocked.
                if (_serialPort == null)
                {
                    _serialPortDisposed = true;
                    _stopping = false;
                    return;
                }
                // Unhooking the handler first means no new read starts against a port that is
                // being closed or disposed.
                _serialPort.DataReceived -= SerialPortDataReceived;
                if (_serialPort.IsOpen)
                {
                    // Unread bytes in the receive buffer are dropped before the port is closed.
                    _serialPort.DiscardInBuffer();
                    _serialPort.Close();
                }
                _serialPort.Dispose();
                _serialPort = null;
                _serialPortDisposed = true;
            }
            catch (InvalidOperationException ex)
            {
                // Close and dispose failures are logged rather than thrown, and _stopping is still
                // reset below so later Stop calls go through.
                Log.Exception(ex);
            }
            catch (ArgumentException ex)
            {
                Log.Exception(ex);
            }
            catch (IOException ex)
            {
                Log.Exception(ex);
            }
            _stopping = false;
        }
    }
}
