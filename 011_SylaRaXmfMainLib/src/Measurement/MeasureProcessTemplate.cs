/*
 * Defines a fixed measurement sequence that subclasses fill in. Run calls Initialize, ScanDevices,
 * AttachDevices, MonitorDevices, Measure, ProcessResult and Finish in that order, setting
 * CurrentState before each step. A cancellation check precedes every step, so Cancel or an
 * internal cancellation takes effect only between steps; CancellationCleanup then runs and the
 * sequence stops in the Canceling state. A run that completes every step ends in Done, and each
 * CurrentState change is published through INotifyPropertyChanged.
 */
namespace SylaRa.Xmf.MainLib.Measurement
{
    using System.Runtime.CompilerServices;
    using SylaRa.Xmf.Entities;

    internal abstract class MeasureProcessTemplate
        : System.ComponentModel.INotifyPropertyChanged
    {
        private MeasurementState _currentState;

        protected MeasureProcessTemplate()
        {
            // A new instance reports Pending until Run is called.
            this.CurrentState = MeasurementState.Pending;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by InjectSimulationData; Run clears it together with InjectionData when it starts.
        /// </summary>
        protected bool Injected { get; private set; }

        protected string InjectionData { get; set; }

        public bool IsCancellationPending { get; private set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Lets a subclass request cancellation itself; CheckCancellation treats it like Cancel but
        /// does not reset it.
        /// </summary>
        protected bool InternalCancellation { get; set; }

        protected bool UseLastDevice { get; private set; }

        /// <summary>
        /// Kept for the next Run only when that run is started with useLastDevice set; otherwise
        /// Run clears it.
        /// </summary>
        public string LastDevice { get; protected set; }

        public MeasurementState CurrentState
        {
            get
            {
                return _currentState;
            }

            private set
            {
                _currentState = value;
                this.OnPropertyChanged("CurrentState");
            }
        }

        public IMeasurementItem MeasurementItem { get; protected set; }

        public void InjectSimulationData(string data)
        {
            this.Injected = true;
            this.InjectionData = data;
        }

        public void Run(bool useLastDevice)
        {
            this.IsRunning = true;
            // Clears any Cancel issued before this run so it cannot stop the new one.
            this.IsCancellationPending = false;

            this.Injected = false;
            this.InjectionData = null;
            this.UseLastDevice = useLastDevice;
            this.LastDevice = useLastDevice ? this.LastDevice : null;

            // A step returns false only when cancellation was seen, so the run stops with
            // CurrentState at Canceling and no later step runs.
            if (!DoInitialize())
            {
                IsRunning = false;
                return;
            }

            if (!DoScanDevices())
            {
                IsRunning = false;
                return;
            }

            if (!DoAttachDevices())
            {
                IsRunning = false;
                return;
            }

            if (!DoMonitorDevices())
            {
                IsRunning = false;
                return;
            }

            if (!DoMeasure())
            {
                IsRunning = false;
                return;
            }

            if (!DoProcessResult())
            {
                IsRunning = false;
                return;
            }

            if (!DoFinish())
            {
                IsRunning = false;
                return;
            }

            // Done is set only after Finish returns, and this is the only place a run reaches that
            // state.
            this.CurrentState = MeasurementState.Done;
            IsRunning = false;
        }

        public void Cancel()
        {
            // Only sets a flag: the running step is not interrupted, and the request takes effect
            // at the next CheckCancellation.
            this.IsCancellationPending = true;
        }

        protected abstract void Initialize();

        protected abstract void ScanDevices();

        protected abstract void AttachDevices();

        protected abstract void MonitorDevices();

        protected abstract void Measure();

        protected abstract void ProcessResult();

        protected abstract void Finish();

        protected abstract void CancellationCleanup();

        /// <summary>
        /// Every step helper has one shape: check cancellation, publish the step's state, run the
        /// abstract step, then report success.
        /// </summary>
        private bool DoFinish()
        {
            if (!CheckCancellation())
            {
                return false;
            }

            this.CurrentState = MeasurementState.Finishing;
            Finish();

            return true;
        }

        private bool DoProcessResult()
        {
            if (!CheckCancellation())
            {
                return false;
            }

            this.CurrentState = MeasurementState.Processing;
            ProcessResult();

            return true;
        }

        private bool DoMeasure()
        {
            if (!CheckCancellation())
            {
                return false;
            }

            this.CurrentState = MeasurementState.Measuring;
            Measure();

            return true;
        }

        private bool DoMonitorDevices()
        {
            if (!CheckCancellation())
            {
                return false;
            }

            this.CurrentState = MeasurementState.Monitoring;
            MonitorDevices();

            return true;
        }

        private bool DoAttachDevices()
        {
            if (!CheckCancellation())
            {
                return false;
            }

            this.CurrentState = MeasurementState.AttachingDevices;
            AttachDevices();

            return true;
        }

        private bool DoScanDevices()
        {
            if (!CheckCancellation())
            {
                return false;
            }

            this.CurrentState = MeasurementState.ScanningDevices;
            ScanDevices();

            return true;
        }

        private bool DoInitialize()
        {
            if (!CheckCancellation())
            {
                return false;
            }

            this.CurrentState = MeasurementState.Initializing;
            Initialize();

            return true;
        }

        /// <summary>
        /// Returns false when either flag is set, after moving to Canceling and running the
        /// subclass cleanup. Only IsCancellationPending is reset, so InternalCancellation stays set
        /// until the subclass clears it.
        /// </summary>
        private bool CheckCancellation()
        {
            if (IsCancellationPending || InternalCancellation)
            {
                this.CurrentState = MeasurementState.Canceling;
                CancellationCleanup();
                IsCancellationPending = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Callers pass the property name explicitly; CallerMemberName only fills it when the
        /// argument is omitted.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
