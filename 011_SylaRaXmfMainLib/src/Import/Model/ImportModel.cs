/*
 * Holds the latest scanned item tree and imports selected items into the parent MainModel's
 * measurement results. ScanDevicesCommand receives this model as both its model and its receiver,
 * so a scan ends in ItemsScanned replacing RootItem and notifying bindings. StartImport groups
 * items by importer type, creates one importer per group, imports each item with it and adds every
 * resulting measurement. Importer failures are logged per item and do not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SylaRa.Core.Extensions;
using SylaRa.Core.Helper;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Import;
using SylaRa.Xmf.MainLib.Import.Commands;
using SylaRa.Xmf.MainLib.Import.Detectors;

namespace SylaRa.Xmf.MainLib.Import.Model
{
	public class ImportModel : NotifyBaseModel, IImportItemReceiver
	{
		private readonly MainModel _mainModel;
		private IImportItem _rootItem;
      
		public ImportModel(IBaseModel parent) : base(parent)
		{
			// This is null when the parent is not a MainModel, and imports then fail when they add
			// results.
			_mainModel = parent as MainModel;
			ScanDevicesCommand = new ScanDevicesCommand(this, this);
		}

		public ICommand ScanDevicesCommand { get; private set; }

		public IImportItem RootItem
		{
			get { return _rootItem; }
			private set
			{
				_rootItem = value;
				OnPropertyChanged("RootItem");
			}
		}

		public override void Destroy(DestroyReason reason, string details)
		{
		}


		#region IImportItemReceiver

		public void ItemsScanned(IImportItem rootItem)
		{
			RootItem = rootItem;
		}

		public void StartImport(IEnumerable<IImportItem> items)
		{
			// Group items by importer
			IEnumerable<IGrouping<Type, IImportItem>> itemGroups = items.GroupBy(item => item.Importer);

			foreach (var itemGroup in itemGroups)
			{
				// Create Importer instance
				IImporter importer = CreateImporterInstance(itemGroup.Key);

				if (importer == null)
				{
					continue;
				}

				foreach (var item in itemGroup)
				{
					// Call importer and get object of type "IMeasurementItem" for each file
					var importedItem = ImportMeasurementItem(importer, item);

					// Add result to result repository
					AddMeasurementItems(importedItem, importer, item);
				}
			}
		}

		private void AddMeasurementItems(IEnumerable<IMeasurementItem> measurementItems, IImporter importer, IImportItem item)
		{
			// ToList runs any deferred work in the importer's sequence here, outside
			// ImportMeasurementItem's try.
			var measurementList = measurementItems == null ? new List<IMeasurementItem>() : measurementItems.ToList();

			if (!measurementList.Any())
			{
				// Warning - no measurement could be imported
				Log.Error(ErrorCodes.Get("E6BY0KO"), item.Name, item.Location, importer.GetType().FullName);
				return;
			}

			foreach (var measurementItem in measurementList)
			{
				_mainModel.MeasurementResultModel.Add(measurementItem, true);
			}
		}

		private IEnumerable<IMeasurementItem> ImportMeasurementItem(IImporter importer, IImportItem item)
		{
			try
			{
				var logs = new List<string>();
				var resultItems = importer.Import(item, logs);
				return resultItems;
			}
			catch (Exception ex)
			{
				// On failure the item yields null, which AddMeasurementItems reports as having no
				// measurements.
				Log.ErrorWithException(ex, ErrorCodes.Get("E6BY0AV"), item.Name, item.Location, importer.GetType().FullName);
			}

			return null;
		}

		private IImporter CreateImporterInstance(Type importerType)
		{
			if (importerType == null)
			{
				Log.Warning(ErrorCodes.Get("E6KAB1Y"));
				return null;

			}
			try
			{
				// A type that is not an IImporter gives null here, and its whole group is skipped.
				var importer = Activator.CreateInstance(importerType) as IImporter;
				return importer;
			}
			catch (Exception ex)
			{
				Log.ErrorWithException(ex, ErrorCodes.Get("E6BXZW5"), importerType.FullName);
			}

			return null;
		}

		#endregion
	}
}
