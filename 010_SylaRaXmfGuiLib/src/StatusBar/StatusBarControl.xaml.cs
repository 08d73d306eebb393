/*
 * Status bar control that, the first time its DataContext becomes a MeasureModel, wraps that model
 * in a SmallMeasureViewModel and hands it to the embedded MeasureControl.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using SylaRa.Xmf.GuiLib.Pages.MeasurePages;
using SylaRa.Xmf.MainLib.Measurement;

namespace SylaRa.Xmf.GuiLib.StatusBar
{
    /// <summary>
    /// Interaction logic for StatusBarControl.xaml
    /// </summary>    
    public partial class StatusBarControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set once a view model has been built; after that, DataContext changes are ignored.
        /// </summary>
        private bool _modelInitialized;

        public StatusBarControl()
        {
            this.InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_modelInitialized)
            {
                return;
            }

            var model = DataContext as MeasureModel;
            // A context that is not a MeasureModel does not set the flag, so a later MeasureModel
            // still initializes the control.
            if (model == null)
            {
                return;
            }

            var viewModel = new SmallMeasureViewModel(model);

            MeasureControl.ViewModel = viewModel;
            _modelInitialized = true;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copies the handler to a local so an unsubscribe between the check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
