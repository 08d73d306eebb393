/*
 * Shows a small measure view model in a status bar and underlines link text while the pointer is
 * over it. A view model set through the ViewModel dependency property, as a binding would, is
 * forwarded by the change callback to the ViewModel setter. The setter stores it, mirrors it into
 * the dependency property and raises PropertyChanged for every property.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SylaRa.Xmf.GuiLib.Pages.MeasurePages;
using JetBrains.Annotations;
using System.ComponentModel;

namespace SylaRa.Xmf.GuiLib.StatusBar {
    /// <summary>
    /// Interaction logic for StatusBarMeasureControl.xaml
    /// </summary>
    internal partial class StatusBarMeasureControl : UserControl, INotifyPropertyChanged {

        /// <summary>
        /// Holds the <see cref="ViewModel"/> value
        /// </summary>
        private SmallMeasureViewModel _viewModel;

        #region Dependency Properties

#region ViewModel property

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof (SmallMeasureViewModel), typeof (StatusBarMeasureControl), new PropertyMetadata(default(SmallMeasureViewModel), ViewModelPropertyChangedCallback));

        private static void ViewModelPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
            StatusBarMeasureControl control = dependencyObject as StatusBarMeasureControl;
            if (control == null) {
                return;
            }

            // A null value, or one that is not a SmallMeasureViewModel, is ignored, so _viewModel
            // keeps the previous model even though the dependency property now holds null.
            SmallMeasureViewModel viewModel = dependencyPropertyChangedEventArgs.NewValue as SmallMeasureViewModel;
            if (viewModel == null) {
                return;
            }

            // The setter calls SetValue again with the value already stored, which leaves the
            // effective value unchanged, so this callback is not raised a second time.
            control.ViewModel = viewModel;
        }

#endregion

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusBarMeasureControl"/> class.
        /// </summary>
        public StatusBarMeasureControl() {
            InitializeComponent();
        }

        public SmallMeasureViewModel ViewModel {
            get { return _viewModel; }
            internal set {
                _viewModel = value;
                SetValue(ViewModelProperty, value);
                // An empty property name tells WPF that all properties changed, so every binding
                // on this control is read again.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // Copying the delegate first keeps an unsubscribe on another thread from leaving it
            // null between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void LinkMouseEnter(object sender, MouseEventArgs e) {
            TextBlock link = sender as TextBlock;
            if (link == null) {
                return;
            }

            // Only TextBlock senders are changed, and LinkMouseLeave removes the underline again.
            link.TextDecorations = TextDecorations.Underline;
        }

        private void LinkMouseLeave(object sender, MouseEventArgs e) {
            TextBlock link = sender as TextBlock;
            if (link == null) {
                return;
            }

            link.TextDecorations = null;
        }
        
    }
}
