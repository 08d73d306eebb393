/*
 * Status control whose view model can be set through a dependency property; the callback copies
 * each non-null SmallMeasureViewModel into a plain CLR property.
 */
using System.Windows;
using System.Windows.Controls;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.MainLib.Measurement;

namespace SylaRa.Xmf.GuiLib.Pages.MeasurePages
{
    /// <summary>
    /// Interaction logic for MeasureStatusControl.xaml
    /// </summary>
    internal partial class MeasureStatusControl
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(SmallMeasureViewModel), typeof(MeasureStatusControl), new PropertyMetadata(null, ViewModelPropertyChangedCallback));

        public MeasureStatusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Not backed by ViewModelProperty: it holds the last value copied by the callback or set
        /// directly, as StatusBarControl does, and setting it does not change the dependency
        /// property.
        /// </summary>
        public SmallMeasureViewModel ViewModel
        {
            get;
            internal set;
        }
        
        private static void ViewModelPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var statusControl = dependencyObject as MeasureStatusControl;
            if (statusControl == null)
            {
                return;
            }

            // A null or other-typed new value leaves the previous view model in place.
            var viewModel = dependencyPropertyChangedEventArgs.NewValue as SmallMeasureViewModel;
            if (viewModel == null)
            {
                return;
            }

            statusControl.ViewModel = viewModel;
        }
    }
}
