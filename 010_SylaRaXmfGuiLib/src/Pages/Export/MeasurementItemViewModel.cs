/*
 * Wraps an IMeasurementItem as an export-list row, adding a checked flag, a statistics flag and a
 * name of its own. Identification, Created, Values and Series read through to the wrapped item.
 * Their setters, AddValue and InsertValue all throw NotImplementedException, so only Name,
 * IsChecked and IsStatistics can be changed. Only IsChecked raises change notification, and only
 * when its value actually changes, which is what the export page's recount listens for.
 */
using System;
using System.Collections.Generic;

using SylaRa.Core.Exceptions;
using SylaRa.Core.Models;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.GuiLib.Pages.Export
{
    internal class MeasurementItemViewModel : NotifyPropertyChanged, IMeasurementItem
    {
        private readonly IMeasurementItem _contextItem;
        private string _name;
        /// <summary>
        /// Rows start checked; the export page unchecks the statistics other than Avg.
        /// </summary>
        private bool _isChecked = true;

        public MeasurementItemViewModel(IMeasurementItem contextItem)
        {
            _contextItem = contextItem;
            // Name is copied once, so renaming the row, as the statistics prefix does, leaves the
            // wrapped item's name unchanged.
            _name = contextItem.Name;
        }

        public string Identification
        {
            get { return _contextItem.Identification; }
            set { throw CoreAssert.CreateException<NotImplementedException>(); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public DateTime Created
        {
            get { return _contextItem.Created; }
            set { throw CoreAssert.CreateException<NotImplementedException>(); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value.Equals(_isChecked))
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        public bool IsStatistics { get; set; }

        public IMeasurementValue AddValue(string name, object value, string displayValue = null, string sourceName = null)
        {
            throw CoreAssert.CreateException<NotImplementedException>();
        }

        public void InsertValue(IMeasurementValue measurementValue)
        {
            throw CoreAssert.CreateException<NotImplementedException>();
        }

        public ICollection<IMeasurementValue> Values
        {
            get { return _contextItem.Values; }
            set { throw CoreAssert.CreateException<NotImplementedException>(); }
        }

        public ICollection<IMeasurementSeries> Series
        {
            get { return _contextItem.Series; }
            set { throw CoreAssert.CreateException<NotImplementedException>(); }
        }
    }
}
