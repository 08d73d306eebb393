using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Resources.Localization;

namespace SylaRa.WpfCore.Controls.Windows {
	
    /// <summary>
    /// Interaction logic for PageWindowControl.xaml
    /// </summary>
    public partial class PageWindowControl : UserControl
    {
        /// <summary>
        /// Changes made by bindings go through SetValue and skip the CLR setter. The change
        /// callback copies them into _mainModel.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PageMangerModel), typeof(PageWindowControl),
                                        new PropertyMetadata(null, ModelPropertyChangedCallback));

        /// <summary>
        /// Cached model used by the click handlers. It is kept in step by the setter and by the
        /// change callback.
        /// </summary>
        private PageMangerModel _mainModel;

        /// <summary>
        /// Initialize controls
        /// </summary>
        public PageWindowControl()
        {
            InitializeComponent();
            // Set here: x:Static reaches public members only, and LangWpfCore is internal.
            NavigateBackText.Text = LangWpfCore.R0008NavigateBack;
        }

        /// <summary>
        /// The instance of the main model which content shall rendered here.
        /// </summary>
        public PageMangerModel Model
        {
            get { return GetValue(ModelProperty) as PageMangerModel; }
            set
            {
                SetValue(ModelProperty, value);
                _mainModel = value;
            }
        }

        public TabControl MainPageTabControl
        {
            get { return MainPageControl; }
        }

        /// <summary>
        /// Property changed dependency handler.
        /// </summary>
        /// <param name="dependencyObject">Dependency object.</param>
        /// <param name="dependencyPropertyChangedEventArgs">Property changed event args.</param>
        private static void ModelPropertyChangedCallback(DependencyObject dependencyObject,
                                                         DependencyPropertyChangedEventArgs
                                                             dependencyPropertyChangedEventArgs)
        {
            var cwc = dependencyObject as PageWindowControl;

            if (cwc == null)
                return;

            // Goes through the setter so _mainModel is updated. Setting the same value again
            // raises no further change, so this does not recurse.
            cwc.Model = dependencyPropertyChangedEventArgs.NewValue as PageMangerModel;
        }

        #region Events

        /// <summary>
        /// Clears the log errors.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Routed event args of the event.</param>
        private void ClearErrorsClick(object sender, MouseButtonEventArgs e)
        {
            var model = _mainModel;

            // Resets both counters shown in the banner. A model must be set before this runs.
            model.Core.ErrorCount = 0;
            model.Core.WarningCount = 0;
        }

        /// <summary>
        /// Shows the log page.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Routed event args of the event.</param>
        private void ShowLogClick(object sender, MouseButtonEventArgs e)
        {
            var model = _mainModel;
            // "Logs" must match the PageOptions name of LogPageControl.
            model.Core.Commands["Core.Models.PageModel.SetPage"].Execute("Logs");
        }

        private void GoBackClick(object sender, MouseButtonEventArgs e)
        {
            var model = _mainModel;
            // The command key must match the name it was registered under.
            model.Core.Commands["Core.Models.PageModel.GoBack"].Execute(null);
        }

        #endregion
    }
}
