/*
 * Drives a measurement comparison table on top of a MeasurementResultModel: it exposes the
 * measurements and statistics, tracks which entry is the reference, and turns model and
 * graph-selection changes into events the view handles (rebuild table, redraw graph, statistics
 * ready, rows changed, renamed). Graph commands are passed through to the MeasureResultViewModel,
 * and deletion is forwarded to the result model after the user confirms it. The constructor makes
 * the subscriptions and Destroy must be called to undo them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SylaRa.Core.Commands;
using SylaRa.Core.Extensions;
using Helper = SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Models;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.GuiLib.Pages.MeasurePages;
using SylaRa.Xmf.MainLib.Measurement;

namespace SylaRa.Xmf.GuiLib.Controls
{
    internal class MeasurementComparisonTableViewModel : BaseViewModel
    {
        private readonly MeasurementResultModel _resultModel;
        private readonly MeasureResultViewModel _measureResultViewModel;

        public ICommand DefaultGraphCommand { get; set; }

        /// <summary>
        /// If the model is not a MeasurementResultModel the constructor stops early: no commands
        /// are created and no events are subscribed, and Destroy then also returns at once.
        /// </summary>
        public MeasurementComparisonTableViewModel(IBaseModel model, MeasureResultViewModel measureResultViewModel)
            : base(model)
        {
            _resultModel = model as MeasurementResultModel;
            if (_resultModel == null)
            {
                return;
            }

            _measureResultViewModel = measureResultViewModel;

            // Starts on the first statistics entry, since -1 maps to Statistics position 0 in the
            // index encoding.
            SelectedComparisonIndex = -1;

            SetReferenceMeasurementCommand = new DelegateCommand(ExecuteSetReferenceCommand);
            DeleteMeasurementCommand = new DelegateCommand(ExecuteDeleteMeasurementCommand);
            // Reuses the result view model's own command instead of wrapping it.
            DefaultGraphCommand = measureResultViewModel.LineSeriesCommand;
            CompareGraphCommand = new DelegateCommand(ExecuteCompareGraphCommand);

            _resultModel.MeasurementItemsChanged += MeasurementItemsChanged;
            _resultModel.MeasurementItemDeleted += MeasurementItemDeleted;
            _resultModel.StatisticsModel.StatisticsAvailable += StatisticsModelStatisticsAvailable;

            _measureResultViewModel.RowGraphValueNames.CollectionChanged += SelectedGraphNamesChanged;
        }

        /// <summary>
        /// Raises SelectedRowsChanged later on the UI dispatcher, after the collection change has
        /// finished, rather than inside the change notification.
        /// </summary>
        private void SelectedGraphNamesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(OnSelectedRowsChanged));            
        }

        /// <summary>
        /// Ignores parameters that are not IMeasurementValue; otherwise asks the result view model
        /// to show a column series for that value's name.
        /// </summary>
        private void ExecuteCompareGraphCommand(object context)
        {
            var value = context as IMeasurementValue;
            if (value == null)
            {
                return;
            }

            _measureResultViewModel.ColumnSeriesCommand.Execute(value.Name);
        }

        public event EventHandler<bool> RebuildTable;

        public event EventHandler RedrawGraph;

        public event EventHandler StatisticsAvailable;

        public event EventHandler<IMeasurementItem> MeasurementRenamed;

        public event EventHandler<IEnumerable<string>> SelectedRowsChanged;        

        public DelegateCommand SetReferenceMeasurementCommand { get; private set; }

        public DelegateCommand DeleteMeasurementCommand { get; private set; }

        public List<IMeasurementItem> Measurements
        {
            get
            {
                return _resultModel.MeasurementItems;
            }
        }

        /// <summary>
        /// Non-negative values index Measurements; negative values index Statistics, with -1
        /// standing for the first statistics entry.
        /// </summary>
        public int SelectedComparisonIndex { get; private set; }

        public IMeasurementItem SelectedComparisonItem
        {
            get
            {
                var collection = SelectedComparisonIndex >= 0 ? Measurements : Statistics;
                // Maps a negative index n to Statistics position -n-1, so -1 gives 0 and -3 gives
                // 2; a position past the end yields null.
                var index = SelectedComparisonIndex < 0 ? -SelectedComparisonIndex - 1 : SelectedComparisonIndex;

                return collection.ElementAtOrDefault(index);
            }
        }

        public ICollection<IMeasurementItem> Statistics
        {
            get
            {
                return _resultModel.StatisticsModel.Statistics;
            }
        }

        public ICommand CompareGraphCommand { get; private set; }

        /// <summary>
        /// Undoes the four subscriptions made in the constructor, so the models no longer hold
        /// references to this view model through their events.
        /// </summary>
        public override void Destroy(DestroyReason reason, string details)
        {
            if (_resultModel == null)
            {
                return;
            }

            _resultModel.MeasurementItemsChanged -= MeasurementItemsChanged;
            _resultModel.MeasurementItemDeleted -= MeasurementItemDeleted;
            _resultModel.StatisticsModel.StatisticsAvailable -= StatisticsModelStatisticsAvailable;
            _measureResultViewModel.RowGraphValueNames.CollectionChanged -= SelectedGraphNamesChanged;
        }


        /// <summary>
        /// Applies the new name to the item before notifying listeners, so handlers already see the
        /// updated name.
        /// </summary>
        public void RenameMeasurement(IMeasurementItem item, string newName)
        {
            item.Name = newName;

            var handler = MeasurementRenamed;
            if (handler == null)
            {
                return;
            }

            handler(this, item);
        }

        public void OnSelectedRowsChanged()
        {
            var handler = SelectedRowsChanged;
            if (handler == null)
            {
                return;
            }

            handler(this, _measureResultViewModel.RowGraphValueNames);
        }

        private void StatisticsModelStatisticsAvailable(object sender, EventArgs eventArgs)
        {
            OnStatisticsAvailable();
        }
        
        private void MeasurementItemsChanged(object sender, EventArgs e)
        {
            OnRebuildTable();
        }

        private void MeasurementItemDeleted(object sender, IMeasurementItem e)
        {
        }

        private void OnRebuildTable(bool keepScroll = false)
        {
            var handler = RebuildTable;
            if (handler == null)
            {
                return;
            }

            handler(this, keepScroll);
        }

        private void OnRedrawGraph()
        {
            var handler = RedrawGraph;
            if (handler == null)
            {
                return;
            }

            handler(this, null);
        }

        /// <summary>
        /// Expects the new index as a boxed int and ignores any other parameter. The graph is
        /// redrawn unless both the old and the new index are negative: moving from -1 to -2 keeps
        /// the graph, while -1 to 0 or 0 to -1 redraws it. The table is rebuilt with keepScroll set
        /// to true before any redraw.
        /// </summary>
        private void ExecuteSetReferenceCommand(object context)
        {
            if (!(context is int))
            {
                return;
            }

            var index = (int)context;
            
            var redrawGraph = SelectedComparisonIndex >= 0 || index >= 0;

            SelectedComparisonIndex = index;

            OnRebuildTable(true);

            if (redrawGraph)
            {
                OnRedrawGraph();
            }
        }

        /// <summary>
        /// A string parameter containing a comma counts as several measurements and makes the
        /// question plural; No is the default button, and only a Yes answer forwards the parameter
        /// to the result model's delete command.
        /// </summary>
        private void ExecuteDeleteMeasurementCommand(object context)
        {
            var multi = context is string && context.ToString().Contains(",");

            var res = MessageBox.Show("Do you really want to delete the measurement" + (multi ? "s" : string.Empty) + "?", Helper.AsmData.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (res != MessageBoxResult.Yes)
            {
                return;
            }

            _resultModel.DeleteMeasurementCommand.Execute(context);
        }

        private void OnStatisticsAvailable()
        {
            var handler = StatisticsAvailable;
            if (handler == null)
            {
                return;
            }

            handler(this, null);
        }
    }
}
