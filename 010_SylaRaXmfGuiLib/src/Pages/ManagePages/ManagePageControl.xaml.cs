/*
 * Code-behind for the "Manage" page. The control asks the main view model to create its own
 * ManagePageViewModel, and hands that model back to the main view model when the page is
 * destroyed. The page view model takes the manage model from its parent MainModel. It also exposes
 * an observable list of measurement items for the view. After Destroy, ViewModel is null.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;
using SylaRa.Xmf.GuiLib.GuiCore;
using SylaRa.Xmf.MainLib;
using SylaRa.Xmf.MainLib.Organization;

namespace SylaRa.Xmf.GuiLib.Pages.ManagePages
{
    /// <summary>
    /// Interaction logic for ManagePageControl.xaml
    /// </summary>
    [PageOptions("Manage")]
    internal partial class ManagePageControl : IPageControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagePageControl"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public ManagePageControl(MainViewModel model)
        {
            // Assigned first because the next line uses it to create the page model.
            _mainViewModel = model;
            // The same main view model that creates this page model is asked to destroy it in
            // Destroy.
            ViewModel = _mainViewModel.CreateModelInstance<ManagePageViewModel>();

            InitializeComponent();
        }

        #endregion

        public ManagePageViewModel ViewModel { get; private set; }

        #region Public methods

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public void Destroy(DestroyReason reason, string details)
        {
            // Passes the reason and details to the main view model that created the model, then
            // drops the page's reference to it.
            _mainViewModel.DestroyModel(ViewModel, reason, details);
            ViewModel = null;
        }

        public bool CustomBackNavigation()
        {
            return true;
        }

        #endregion

        #region Fields

        private readonly MainViewModel _mainViewModel;

        #endregion
    }

    /// <summary>
    /// Page model that takes its manage model from the parent and holds the items shown on the
    /// page.
    /// </summary>
    internal class ManagePageViewModel : SylaRa.Core.Models.BaseViewModel
    {
        public ManagePageViewModel(MainModel parent) : base(parent)
        {
            ParentModel = parent;
            // Read once during construction, so if the parent later replaces its ManageModel, this
            // property does not change.
            ManageModel = ParentModel.ManageModel;

            Items = new System.Collections.ObjectModel.ObservableCollection<Xmf.Entities.MeasurementItem>();
            // The two items are created 0.7 and 0.69 days before now, which is about 16.8 and 16.6
            // hours ago.
            Items.Add(new Xmf.Entities.MeasurementItem(){Device = "JalsavoIQ", Created = System.DateTime.Now.AddDays(-0.7)});
            Items.Add(new Xmf.Entities.MeasurementItem(){Device = "JalsavoIQ", Created = System.DateTime.Now.AddDays(-0.69)});
        }

        public MainModel ParentModel { get; private set; }

        public ManageModel ManageModel { get; private set; }

        public System.Collections.ObjectModel.ObservableCollection<Xmf.Entities.MeasurementItem> Items { get; private set; }

        /// <summary>
        /// Does nothing; the owning control clears its reference after calling DestroyModel.
        /// </summary>
        public override void Destroy(DestroyReason reason, string details)
        {
        }
    }
}
