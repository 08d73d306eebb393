/*
 * Builds the checkable list of rows offered for export from the main model's measurement results.
 * It keeps SelectionCount equal to the number of checked rows by recounting whenever any row
 * property changes. Statistics rows are added only when there is more than one measurement.
 * OpenFileAfterExport reads and writes a user-scoped setting directly and keeps no local copy.
 * Destroy detaches the row handlers.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using SylaRa.Core.Configuration;
using SylaRa.Core.Extensions;
using SylaRa.Core.Models;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.MainLib;

namespace SylaRa.Xmf.GuiLib.Pages.Export
{
    internal class ExportPageViewModel : BaseViewModel
    {
        private int _selectionCount;

        public ExportPageViewModel(MainModel model)
            : base(model)
        {
            var resultModel = model.MeasurementResultModel;

            Measurements = new ObservableCollection<MeasurementItemViewModel>();

            foreach (var item in resultModel.MeasurementItems)
            {
                var viewModel = new MeasurementItemViewModel(item);
                viewModel.PropertyChanged += ItemViewModelPropertyChanged;
                Measurements.Add(viewModel);
            }

            // With 3 measurements and statistics Avg, Min and Max, the list has 6 rows.
            // Measurement rows start checked, and of the statistics only Avg does, so
            // SelectionCount is 4.
            if (Measurements.Count > 1)
            {
                foreach (var item in resultModel.StatisticsModel.Statistics)
                {
                    var viewModel = new MeasurementItemViewModel(item);
                    viewModel.Name = "Statistics - {0}".FormatInvariant(viewModel.Name);
                    viewModel.IsStatistics = true;
                    // The handler is attached only after IsChecked is set, so this change triggers
                    // no recount; the count taken in the constructor's last step covers it.
                    viewModel.IsChecked = item.Name == "Avg";
                    viewModel.PropertyChanged += ItemViewModelPropertyChanged;
                    Measurements.Add(viewModel);
                }
            }

            SelectionCount = Measurements.Count(item => item.IsChecked);
        }

        private void ItemViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SelectionCount = Measurements.Count(item => item.IsChecked);
        }

        public int SelectionCount
        {
            get { return _selectionCount; }
            private set
            {
                if (value == _selectionCount)
                    return;
                _selectionCount = value;
                OnPropertyChanged();
            }
        }

        public bool OpenFileAfterExport
        {
            get
            {
                // Defaults to true when the setting has not been stored.
                return Core.Settings.GetBoolean("OpenFileAfterExport", SettingsScope.User, true);
            }
            set
            {
                Core.Settings.SetBoolean("OpenFileAfterExport", value, SettingsScope.User);
                OnPropertyChanged();
            }
        }

        public override void Destroy(DestroyReason reason, string details)
        {
            foreach (var measurementItemViewModel in Measurements)
            {
                measurementItemViewModel.PropertyChanged -= ItemViewModelPropertyChanged;
            }
        }

        public ObservableCollection<MeasurementItemViewModel> Measurements { get; private set; }
    }
}
