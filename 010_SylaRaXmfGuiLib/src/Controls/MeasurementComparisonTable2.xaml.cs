/*
 * Hosts the comparison table and receives its view model through a dependency property. Once the
 * control has loaded, it tells the view model so that it can begin its own work.
 */
using System.Windows;
using System.Windows.Controls;
using SylaRa.Core.Models;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.GuiLib.Pages.MeasurePages;
using SylaRa.Xmf.MainLib.Measurement;

namespace SylaRa.Xmf.GuiLib.Controls
{
	/// <summary>
	/// Interaction logic for MeasurementComparisonTable2.xaml
	/// </summary>
	internal partial class MeasurementComparisonTable2
	{
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(MeasurementComparisonTableViewModel), typeof(MeasurementComparisonTable2), new PropertyMetadata(null, ViewModelChangedCallback));


		public MeasurementComparisonTable2()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Ignores changes whose new value is null or not a MeasurementComparisonTableViewModel, so
		/// only a real view model is written back to the property.
		/// </summary>
		private static void ViewModelChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			var control = dependencyObject as MeasurementComparisonTable2;
			var viewModel = dependencyPropertyChangedEventArgs.NewValue as MeasurementComparisonTableViewModel;
			if (control == null || viewModel == null)
			{
				return;
			}

			control.ViewModel = viewModel;
		}

		public MeasurementComparisonTableViewModel ViewModel
		{
			get { return (MeasurementComparisonTableViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		/// <summary>
		/// Skipped when no view model has been assigned yet, so loading an unbound control does
		/// nothing.
		/// </summary>
		private void ControlLoaded(object sender, RoutedEventArgs e)
		{
			var viewModel = ViewModel;
			if (viewModel == null)
			{
				return;
			}

			viewModel.ControlLoaded();
		}
	}
}
