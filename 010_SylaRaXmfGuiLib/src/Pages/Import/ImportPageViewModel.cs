/*
 * Drives the import page. It browses an import tree from ImportModel, lists the current folder's
 * sub-containers and files with a breadcrumb trail, and gathers checked files in a private
 * container whose children feed the import command and a sorted view. A RootItem change from the
 * model wraps the new root and resets the browser. Selecting a container or going up runs
 * ApplySelectedContainer, which updates the lists and breadcrumbs and hooks each shown file to the
 * checked container. Files can also be added through a file dialog, and commands check or uncheck
 * items and change the sort order of the checked list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using Microsoft.Win32;

using SylaRa.Core.Commands;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Dialogs;
using SylaRa.Xmf.Entities.Import;
using SylaRa.Xmf.GuiLib.Pages.Import.Commands;
using SylaRa.Xmf.MainLib;
using SylaRa.Xmf.MainLib.Import.Detectors;
using SylaRa.Xmf.MainLib.Import.Model;

namespace SylaRa.Xmf.GuiLib.Pages.Import
{
    internal sealed class ImportPageViewModel : BaseViewModel
    {
        private IEnumerable<ImportItemViewModel> _currentContainers;

        private IEnumerable<ImportItemViewModel> _currentItems;

        private IImportItem _selectedContainer;

        private ImportItemViewModel _selectedItem;

        private ImportItemViewModel _rootItem;

        /// <summary>
        /// Its children are the checked items, shared by every file node, the import command and
        /// the sorted view behind CheckedItemsContainer.
        /// </summary>
        private readonly ImportItemViewModel _checkedItemsContainer = new ImportItemViewModel(new ImportItem());

        public ImportPageViewModel(MainModel mainModel)
            : base(mainModel)
        {
            Model = mainModel.ImportModel;

            Breadcrumbs = new ObservableCollection<IImportItem>();

            _checkedItemsContainer.ObservableChildren.CollectionChanged += CheckedItemsChanged;

            // The Sort* properties read the first sort description, so this collection must never
            // be left empty.
            _checkedItemsContainer.SortDescription.Add(new SortDescription("Name", ListSortDirection.Ascending));

            Model.PropertyChanged += ModelPropertyChanged;

            // The handler is attached before the scan, so a RootItem change raised during the scan
            // is not missed.
            Model.ScanDevicesCommand.Execute(null);

            ImportCommand = new ImportSelectedMeasurementsCommand(Model, _checkedItemsContainer.ObservableChildren);
            FolderUpCommand = new DelegateCommand(ExecuteFolderUpCommand);
            SelectFileCommand = new DelegateCommand(ExecuteSelectFileCommand);
            SortCommand = new DelegateCommand(ExecuteSortCommand);
            SelectCommand = new DelegateCommand(ExecuteSelectCommand);
        }

        public ImportModel Model { get; set; }

        public ImportSelectedMeasurementsCommand ImportCommand { get; set; }

        public ObservableCollection<IImportItem> Breadcrumbs { get; private set; }

        public ImportItemViewModel RootItem
        {
            get
            {
                return _rootItem;
            }
            private set
            {
                _rootItem = value;

                OnPropertyChanged();

                var rootContainer = _rootItem;
                if (rootContainer.Children != null)
                {
                    // Skips at most two levels of single-child containers. For example, root → one
                    // device → one folder with three entries shows those three; a third single
                    // level is not skipped, nor a single child that is a file.
                    for (int i = 0; i < 2; i++)
                    {
                        if (rootContainer.Children == null)
                            break;
                        if (rootContainer.Children.Count != 1 || !rootContainer.Children.First().IsContainer)
                            break;
                        rootContainer = (ImportItemViewModel) rootContainer.Children.First();
                    }
                }

                // Where is deferred, so this query and the other list queries are re-evaluated on
                // each enumeration. The casts hold because ObservableChildren only creates
                // ImportItemViewModel nodes.
                CurrentContainers = rootContainer.Children != null ? rootContainer.Children.Where(child => child.IsContainer).Cast<ImportItemViewModel>() : null;
                CurrentItems = null;
                SelectedContainer = null;
                SelectedItem = null;

                Breadcrumbs.Clear();
                // The trail starts at the container reached after skipping, so FolderUp cannot go
                // above it.
                Breadcrumbs.Add(rootContainer);

                // Files beside the shown folders are offered as items, as in any opened folder.
                if (rootContainer.Children != null)
                    ApplySelectedContainer(rootContainer);
            }
        }

        public IImportItem SelectedContainer
        {
            get { return _selectedContainer; }
            set
            {
                _selectedContainer = value;
                OnPropertyChanged();

                // Null only clears the selection. ApplySelectedContainer sets this property to
                // null, so this return also ends that nested call.
                if (_selectedContainer == null)
                    return;

                ApplySelectedContainer(_selectedContainer);
            }
        }

        public ImportItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<ImportItemViewModel> CurrentContainers
        {
            get
            {
                return _currentContainers;
            }
            private set
            {
                _currentContainers = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<ImportItemViewModel> CurrentItems
        {
            get
            {
                return _currentItems;
            }
            private set
            {
                _currentItems = value;
                OnPropertyChanged();
            }
        }

        public CollectionView CheckedItemsContainer
        {
            get { return _checkedItemsContainer.SortedChildren; }
        }

        public DelegateCommand FolderUpCommand { get; private set; }

        public DelegateCommand SelectFileCommand { get; private set; }

        public DelegateCommand SortCommand { get; private set; }

        public double SortNameOpacity
        {
            // The active sort key is shown at full opacity and the other is dimmed to 0.35.
            get { return _checkedItemsContainer.SortDescription.First().PropertyName == "Name" ? 1 : 0.35; }
        }

        public double SortDateOpacity
        {
            get { return _checkedItemsContainer.SortDescription.First().PropertyName == "Date" ? 1 : 0.35; }
        }

        public string SortNameIcon
        {
            get
            {
                var description = _checkedItemsContainer.SortDescription.First();
                return description.PropertyName == "Name" && description.Direction == ListSortDirection.Descending ?
                    "appbar_sort_alphabetical_descending" : "appbar_sort_alphabetical_ascending";
            }
        }

        public string SortDateIcon
        {
            get
            {
                var description = _checkedItemsContainer.SortDescription.First();
                return description.PropertyName == "Date" && description.Direction == ListSortDirection.Descending ?
                    "appbar_sort_numeric_descending" : "appbar_sort_numeric_ascending";
            }
        }

        public DelegateCommand SelectCommand { get; private set; }

        public override void Destroy(DestroyReason reason, string details)
        {
            Model.PropertyChanged -= ModelPropertyChanged;
            _checkedItemsContainer.ObservableChildren.CollectionChanged -= CheckedItemsChanged;
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "RootItem")
                return;
            // Each new root gets fresh view models. Checked entries survive because the checked
            // container holds its own references, matched by Location.
            RootItem = new ImportItemViewModel(Model.RootItem);
        }

        private void ExecuteFolderUpCommand(object context)
        {
            // At least two elements required to navigate up
            if (Breadcrumbs.Count < 2)
                return;

            // The last breadcrumb is the container whose sub-containers are listed, so going up
            // shows its parent's. With the trail [root, A] and a file-only folder B opened from A,
            // B is not in the trail, and going up shows root.
            var parent = Breadcrumbs[Breadcrumbs.Count - 2];
            Breadcrumbs.RemoveAt(Breadcrumbs.Count - 1);
            ApplySelectedContainer(parent);
        }

        private void ApplySelectedContainer(IImportItem container)
        {
            var childContainer = container.Children.Where(child => child.IsContainer).Cast<ImportItemViewModel>();
            
            // This is a folder with further containers
            if (childContainer.Any())
            {
                CurrentContainers = container.Children.Where(child => child.IsContainer).Cast<ImportItemViewModel>();
                SelectedContainer = null;
                // The reference check keeps the container from being added twice when it is
                // re-applied, as after FolderUp or from the RootItem setter.
                if (Breadcrumbs.LastOrDefault() != container)
                    Breadcrumbs.Add(container);
            }

            // Child view models are cached, so each enumeration of this query yields the same node
            // objects. The container assigned below therefore stays on the nodes bound in the
            // view.
            CurrentItems = container.Children.Where(child => !child.IsContainer)
                .Cast<ImportItemViewModel>();
            foreach (var currentItem in CurrentItems)
            {
                // Assigning the container syncs each file's checkmark with the checked list.
                currentItem.CheckedItemsContainer = _checkedItemsContainer;
            }

            SelectedItem = null;
        }

        private void CheckedItemsChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Resyncs the shown files after any change to the checked list, so a file checked or
            // unchecked through another node, such as one from the file dialog, shows the right
            // state.
            if (CurrentItems == null)
                return;
            foreach (var currentItem in CurrentItems)
            {
                currentItem.CheckedItemsContainer = _checkedItemsContainer;
            }
        }

        private void ExecuteSelectFileCommand(object context)
        {
            // The lite edition cannot pick files; it only gets the message for a fixed error code.
            if (Core.License.Edition == "lite")
            {
                MessageDialog.Show(ErrorCodes.Get("E6N2GQR"), null, MessageBoxButton.OK, MessageBoxImage.Asterisk,
                    MessageBoxResult.Cancel, MessageBoxOptions.None);
                return;
            }

            var openFileDialog = new OpenFileDialog { Multiselect = true, DefaultExt = ".csv" };
            if (openFileDialog.ShowDialog() != true)
                return;
            var detector = new ImportTypeDetector();
            foreach (var file in openFileDialog.FileNames)
            {
                var importItem = new ImportItem()
                {
                    Name = Path.GetFileName(file), 
                    Location = file, 
                    Date = File.GetCreationTime(file)
                };
                // The importer type is detected per file from its FileInfo.
                importItem.Importer = detector.GetImporterType(new FileInfo(file));
                // The node is kept nowhere but in the checked list. The container must be set
                // before IsChecked, or checking would only flip the local flag.
                var viewModel = new ImportItemViewModel(importItem) { CheckedItemsContainer = _checkedItemsContainer };
                viewModel.IsChecked = true;
            }
        }

        private void ExecuteSortCommand(object sortDescription)
        {
            var name = sortDescription.ToString();
            var oldDescription = _checkedItemsContainer.SortDescription.First();
            // Repeating the active key while it is ascending switches it to descending; anything
            // else sorts ascending. From Name ascending, "Date" gives Date ascending, "Date" again
            // gives Date descending, and a third time gives Date ascending.
            var direction = name == oldDescription.PropertyName && oldDescription.Direction != ListSortDirection.Descending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;
            _checkedItemsContainer.SortDescription.Clear();
            _checkedItemsContainer.SortDescription.Add(new SortDescription(name, direction));
            // Name in the same direction breaks ties. Clear and these Adds run together, so the
            // collection is empty only in between.
            _checkedItemsContainer.SortDescription.Add(new SortDescription("Name", direction));
            OnPropertyChanged("SortNameIcon");
            OnPropertyChanged("SortDateIcon");
            OnPropertyChanged("SortNameOpacity");
            OnPropertyChanged("SortDateOpacity");
        }

        private void ExecuteSelectCommand(object context)
        {
            // A null parameter becomes an empty string and so falls into the branch that unchecks
            // the current items.
            var command = context == null ? string.Empty : context.ToString();
            if (command == "noneall")
            {
                if (_checkedItemsContainer.Children == null)
                    return;
                // Copied first because unchecking removes each node from this collection while it
                // is being walked.
                var items = _checkedItemsContainer.Children.ToList();
                foreach (ImportItemViewModel item in items)
                {
                    item.IsChecked = false;
                }
            }
            else
            {
                if (CurrentItems == null)
                    return;
                // "all" checks the current folder's files; any other value unchecks them.
                var check = command == "all";
                foreach (var item in CurrentItems)
                {
                    item.IsChecked = check;
                }
            }
        }
    }
}
