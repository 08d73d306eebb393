/*
 * Drives the measure page: the control gets its MainViewModel either from the constructor or from
 * the MainViewModel dependency property. Each assignment creates a fresh MeasurePageViewModel and
 * a cancel command that runs the core GoBack command. The view model listens to the shared
 * MeasureModel and re-raises its three state-derived properties whenever MeasurementState changes.
 * When measurement data arrives, it switches to the "MeasureResult" page on the UI thread, and
 * Destroy detaches both handlers.
 */
using System.Windows;
using SylaRa.Xmf.MainLib.Localization;
using SylaRa.Core.Commands;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.Xmf.GuiLib.GuiCore;
using SylaRa.Xmf.MainLib;
using SylaRa.Xmf.MainLib.Measurement;
using SylaRa.WpfCore.Pages;

namespace SylaRa.Xmf.GuiLib.Pages.MeasurePages
{
    [PageOptions("Measure")]
    internal partial class MeasurePageControl : IPageControl
    {
        #region Data members
        /// <summary>
        /// The change callback copies a non-null MainViewModel value into the CLR property of the
        /// same name, which in turn runs InitControl.
        /// </summary>
        public static readonly DependencyProperty MainViewModelProperty =
            DependencyProperty.Register("MainViewModel", typeof(MainViewModel), typeof(MeasurePageControl),
                                        new PropertyMetadata(null, MainViewModelChangedCallback));

        private MainViewModel _mainViewModel;
        #endregion // Data members

        #region Constructors

        /// <summary>
        /// Assigned before InitializeComponent, so ViewModel and CancelCommand already exist when
        /// the markup is loaded.
        /// </summary>
        public MeasurePageControl(MainViewModel model)
        {
            MainViewModel = model;

            InitializeComponent();
        }

        /// <summary>
        /// ViewModel and CancelCommand stay null until MainViewModel is assigned, for example
        /// through MainViewModelProperty.
        /// </summary>
        public MeasurePageControl()
        {
            InitializeComponent();
        }

        #endregion // Constructors

        #region Methods

        #region Implementation of IPageControl
        public MainViewModel MainViewModel
        {
            get { return _mainViewModel; }
            // Every assignment, even of the same instance, runs InitControl and replaces both
            // ViewModel and CancelCommand.
            set
            {
                _mainViewModel = value;
                InitControl();
            }
        }

        public DelegateCommand CancelCommand { get; private set; }
        public MeasurePageViewModel ViewModel { get; set; }

        /// <summary>
        /// ViewModel is cleared after DestroyModel, which unhooks it from the MeasureModel events.
        /// </summary>
        public void Destroy(DestroyReason reason, string details)
        {
            MainViewModel.DestroyModel(ViewModel, reason, details);
            ViewModel = null;
        }

        public bool CustomBackNavigation()
        {
            return true;
        }
        #endregion // Implementation of IPageControl

        #region Private methods
        /// <summary>
        /// Values that are not a MainViewModel, including null, are ignored, so the current model
        /// is kept.
        /// </summary>
        private static void MainViewModelChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Parse
            var measurePage = dependencyObject as MeasurePageControl;
            if (measurePage == null)
                return;

            // Parse
            var mainViewModel = dependencyPropertyChangedEventArgs.NewValue as MainViewModel;
            if (mainViewModel == null)
                return;

            measurePage.MainViewModel = mainViewModel;
        }

        private void InitControl()
        {
            ViewModel = MainViewModel.CreateModelInstance<MeasurePageViewModel>();
            // The command is always executable and forwards its parameter to the core GoBack
            // command.
            CancelCommand = new DelegateCommand(MainViewModel.Core.Commands["Core.Models.PageModel.GoBack"].Execute, o => true);
        }

        private void MeasurePageControlLoaded(object sender, RoutedEventArgs e)
        {
            // Needs to be last step, in order to guarantee all setup has been given
            ViewModel.ControlLoaded();
        }
        #endregion // Private methods

        #endregion // Methods
    }
    class MeasurePageViewModel : BaseViewModel
    {
        #region Construction and Destruction

        /// <summary>
        /// MeasureModel belongs to the parent model; the two handlers attached here are removed in
        /// Destroy.
        /// </summary>
        public MeasurePageViewModel(MainModel model)
            : base(model)
        {
            ParentModel = model;
            MeasureModel = ParentModel.MeasureModel;
            MeasureModel.PropertyChanged += MeasureModelPropertyChanged;
            MeasureModel.OnDataReceived += OnDataReceived;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the page switch on the UI thread and blocks the raising thread
        /// until it finishes.
        /// </summary>
        private void OnDataReceived(object sender, MeasurementEventArgs measurementEventArgs)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(ProceedToResultPage);
        }

        #endregion // Construction and Destruction

        #region Properties
        public MainModel ParentModel { get; private set; }
        public MeasureModel MeasureModel { get; private set; }
        public string MeasurementStatusString
        {
            get
            {
                // The key is the prefix plus the enum name, so the Measuring state looks up
                // "R0003MeasurementStatusMeasuring".
                return LangIndex.Instance["R0003MeasurementStatus" + MeasureModel.MeasurementState];
            }
        }
        public bool WorkingAnimationActive
        {
            // True only for Initializing, Monitoring and Measuring.
            get { return (MeasureModel.MeasurementState == MeasurementState.Initializing
                        || MeasureModel.MeasurementState == MeasurementState.Monitoring
                        || MeasureModel.MeasurementState == MeasurementState.Measuring); }
        }
        public int ActiveTabIndex
        {
            // Tab 0 covers Initializing and Monitoring; every other state, including Measuring,
            // selects tab 1.
            get { return (MeasureModel.MeasurementState == MeasurementState.Initializing || MeasureModel.MeasurementState == MeasurementState.Monitoring) ? 0 : 1;  }
        }
        #endregion // Properties

        #region Implementation of IDestructible

        public override void Destroy(DestroyReason reason, string details)
        {
            MeasureModel.PropertyChanged -= MeasureModelPropertyChanged;
            MeasureModel.OnDataReceived -= OnDataReceived;
        }

        #endregion // Implementation of IDestructible

        #region Private Methods
        #region Overrides of BaseViewModel

        public override void ControlLoaded()
        {
            base.ControlLoaded();
        }

        #endregion
        /// <summary>
        /// Only MeasurementState changes are forwarded, because the three properties raised below
        /// are the only ones derived from it.
        /// </summary>
        private void MeasureModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Log.Advanced("MeasurePageViewModel.MeasureModelPropertyChanged with {0}".FormatInvariant(e.PropertyName));

            // Find out if just the measurement state is changed
            switch (e.PropertyName)
            {
                case "MeasurementState":
                    OnPropertyChanged("MeasurementStatusString");
                    OnPropertyChanged("WorkingAnimationActive");
                    OnPropertyChanged("ActiveTabIndex");
                    break;
            }
        }

        private void ProceedToResultPage()
        {
            // The page is switched by name through the shared core command, not by constructing
            // the result page here.
            Core.Commands["Core.Models.PageModel.SetPage"].Execute("MeasureResult");
        }
        #endregion // Private Methods
    }
}
