/*
 * Wraps an IImportItem as a node of the import browser, building child view models lazily and
 * exposing them through a sortable default collection view. Checked state is held in a shared
 * container item. Once CheckedItemsContainer is set, checking a node adds it to that container's
 * Children, and unchecking removes the entry with the same Location. Assigning the container reads
 * the state back by matching Location. Location is therefore the identity of a checked entry, so
 * different node objects for one file share a single entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;

using JetBrains.Annotations;

using SylaRa.Xmf.Entities.Import;

namespace SylaRa.Xmf.GuiLib.Pages.Import
{
    internal class ImportItemViewModel : IImportItem, INotifyPropertyChanged
    {
        private readonly IImportItem _item;

        private bool _isChecked;
        private ObservableCollection<IImportItem> _viewModelChildren;

        /// <summary>
        /// Shared holder for checked items; while it is null, IsChecked only flips the local flag.
        /// </summary>
        private IImportItem _checkedItemsContainer;

        private CollectionView _view;

        public ImportItemViewModel(IImportItem item)
        {
            _item = item;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;

                if (_checkedItemsContainer == null)
                {
                    OnPropertyChanged();
                    return;
                }

                // Matching by Location rather than by reference lets a node built later for the
                // same file, for example after a rescan, find the existing entry.
                var item = _checkedItemsContainer.Children.FirstOrDefault(it => it.Location == Location);

                if (_isChecked)
                {
                    if (item == null)
                    {
                        // Added only when absent, so checking the same location twice leaves a
                        // single entry.
                        _checkedItemsContainer.Children.Add(this);
                    }
                }
                else
                {
                    _checkedItemsContainer.Children.Remove(item);
                }

                OnPropertyChanged();
            }
        }

        public string Name
        {
            get { return _item.Name; }
        }

        public DateTime Date
        {
            get { return _item.Date; }
        }

        public string Location
        {
            get { return _item.Location; }
        }

        public bool IsContainer
        {
            get { return _item.IsContainer; }
        }

        public IImportItem CheckedItemsContainer
        {
            get
            {
                return _checkedItemsContainer;
            }
            set
            {
                // Sets the field, not IsChecked, so assigning the container only refreshes the
                // checkmark and never adds or removes entries. A null container leaves the flag as
                // it was.
                _checkedItemsContainer = value;
                if (_checkedItemsContainer != null)
                {
                    _isChecked = _checkedItemsContainer.Children.Any(item => item.Location == Location);
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        public ICollection<IImportItem> Children
        {
            get
            {
                return ObservableChildren;
            }
        }

        public Type Importer
        {
            get { return _item.Importer; }
        }

        public ObservableCollection<IImportItem> ObservableChildren
        {
            get
            {
                if (_viewModelChildren != null)
                    return _viewModelChildren;

                // Built once, on first access, from the wrapped item's children; each child
                // receives this node's current container. Later changes to that container on this
                // node do not reach children that already exist.
                _viewModelChildren = new ObservableCollection<IImportItem>();

                foreach (var item in _item.Children)
                {
                    var viewModel = new ImportItemViewModel(item)
                    {
                        CheckedItemsContainer = CheckedItemsContainer
                    };
                    _viewModelChildren.Add(viewModel);
                }

                return _viewModelChildren;
            }
        }

        public CollectionView SortedChildren
        {
            get
            {
                if (_view == null)
                {
                    _view = (CollectionView)CollectionViewSource.GetDefaultView(ObservableChildren);
                }
                return _view;
            }
        }

        public SortDescriptionCollection SortDescription
        {
            get { return SortedChildren.SortDescriptions; }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
