using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using SylaRa.Core.Commands;
using SylaRa.Core.Extensions;
using SylaRa.Core.Models;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.MainLib.Measurement
{
    /// <summary>
    /// Holds the measurement results of the session: items imported from files and items received
    /// from a device or the simulation, and the statistics over them. Its events are raised on the
    /// thread (synchronization context) that created it: device data arrives on a reading thread.
    /// </summary>
    public class MeasurementResultModel : NotifyBaseModel
    {
        private readonly List<IMeasurementItem> _measurementItems = new List<IMeasurementItem>();
        private readonly MeasureModel _measureModel;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private int _unnamedCount;

        public MeasurementResultModel(MainModel parent)
            : base(parent)
        {
            StatisticsModel = new StatisticsModel();
            DeleteMeasurementCommand = new DelegateCommand(ExecuteDeleteMeasurementCommand);

            _measureModel = parent.MeasureModel;
            _measureModel.OnDataReceived += MeasureModelOnDataReceived;
        }

        public event EventHandler MeasurementItemsChanged;

        public event EventHandler<IMeasurementItem> MeasurementItemDeleted;

        public List<IMeasurementItem> MeasurementItems
        {
            get { return _measurementItems; }
        }

        public StatisticsModel StatisticsModel { get; private set; }

        /// <summary>
        /// Deletes the measurements at the given indices; the parameter reads "i" or "i,j,...".
        /// </summary>
        public ICommand DeleteMeasurementCommand { get; private set; }

        /// <summary>
        /// Adds one item. An item without a name is named "Measurement n", its empty "Name" value
        /// takes the item's name, and an item without a creation time gets the time it arrived.
        /// With <paramref name="notify"/> the statistics are computed again and
        /// MeasurementItemsChanged is raised.
        /// </summary>
        public void Add(IMeasurementItem measurementItem, bool notify)
        {
            lock (_measurementItems)
            {
                if (string.IsNullOrEmpty(measurementItem.Name))
                {
                    measurementItem.Name = "Measurement {0}".FormatInvariant(++_unnamedCount);
                }

                var nameValue = measurementItem.Values.FirstOrDefault(value => value.Name == "Name" && value.Value == null) as MeasurementValue;
                if (nameValue != null)
                {
                    nameValue.Value = measurementItem.Name;
                }

                var item = measurementItem as MeasurementItem;
                if (item != null && item.Created == default(DateTime))
                {
                    item.Created = DateTime.Now;
                }

                _measurementItems.Add(measurementItem);
            }

            if (notify)
            {
                OnMeasurementItemsChanged();
            }
        }

        /// <summary>
        /// Removes every item; each removed item is announced as the delete command does.
        /// </summary>
        public void Clear()
        {
            List<IMeasurementItem> removed;
            lock (_measurementItems)
            {
                removed = _measurementItems.ToList();
                _measurementItems.Clear();
            }

            OnMeasurementItemsDeleted(removed);
            OnMeasurementItemsChanged();
        }

        public override void Destroy(DestroyReason reason, string details)
        {
            _measureModel.OnDataReceived -= MeasureModelOnDataReceived;
        }

        private void MeasureModelOnDataReceived(object sender, MeasurementEventArgs measurementEventArgs)
        {
            if (measurementEventArgs.MeasurementItems == null || measurementEventArgs.MeasurementItems.Count == 0)
            {
                return;
            }

            foreach (var measurementItem in measurementEventArgs.MeasurementItems)
            {
                Add(measurementItem, false);
            }

            OnMeasurementItemsChanged();
        }

        private void ExecuteDeleteMeasurementCommand(object context)
        {
            if (context == null)
            {
                return;
            }

            var deleted = new List<IMeasurementItem>();

            lock (_measurementItems)
            {
                var indices = context.ToString().Split(',')
                                     .Select(part => { int index; return int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out index) ? index : -1; })
                                     .Where(index => index >= 0 && index < _measurementItems.Count)
                                     .Distinct()
                                     .OrderByDescending(index => index);

                // From the highest index down, so the lower indices still point at their items.
                foreach (var index in indices)
                {
                    deleted.Add(_measurementItems[index]);
                    _measurementItems.RemoveAt(index);
                }
            }

            if (deleted.Count == 0)
            {
                return;
            }

            OnMeasurementItemsDeleted(deleted);
            OnMeasurementItemsChanged();
        }

        private void OnMeasurementItemsDeleted(List<IMeasurementItem> deleted)
        {
            OnContext(() =>
            {
                var handler = MeasurementItemDeleted;
                if (handler != null)
                {
                    deleted.ForEach(item => handler(this, item));
                }
            });
        }

        private void OnMeasurementItemsChanged()
        {
            OnContext(() =>
            {
                List<IMeasurementItem> snapshot;
                lock (_measurementItems)
                {
                    snapshot = _measurementItems.ToList();
                }

                StatisticsModel.Calculate(snapshot);

                var handler = MeasurementItemsChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Runs <paramref name="raise"/> on the creating context and waits for it, as MainModel
        /// hands received data to the UI thread.
        /// </summary>
        private void OnContext(Action raise)
        {
            if (_context == null || _context == SynchronizationContext.Current)
            {
                raise();
                return;
            }

            _context.Send(state => raise(), null);
        }
    }
}
