/*
 * Builds a tree of importable items. It instantiates each scanner type, lets each scanner
 * enumerate its items, and hands the combined container root to the receiver. A scanner that fails
 * to construct is logged and left out. A scanner whose enumeration throws is represented by a
 * child item named after the exception, so one failing scanner does not stop the others.
 */
using System;
using System.Collections.Generic;
using SylaRa.Core.Commands;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;
using SylaRa.Xmf.Entities.Import;
using SylaRa.Xmf.MainLib.Import.Model;
using SylaRa.Xmf.MainLib.Import.JalsavoIQ;

namespace SylaRa.Xmf.MainLib.Import.Commands
{
	class ScanDevicesCommand : BaseCommand
	{
		private readonly ImportModel _importModel;
		private readonly IImportItemReceiver _importItemReceiver;

		public ScanDevicesCommand(ImportModel importModel, IImportItemReceiver importItemReceiver)
		{
			_importModel = importModel;
			_importItemReceiver = importItemReceiver;
		}

		public override void Execute(object parameter)
		{
			base.Execute(parameter);

			// Prepare Result root
			var scanners = GetScannerTypes();
			var scannerInstances = GetScannerInstances(scanners);
			var rootResult = new ImportItem {IsContainer = true};

			// Call result emitters
			ScanItems(rootResult, scannerInstances);

			// Send rootResult to Receiver
			_importItemReceiver.ItemsScanned(rootResult);
		}

		private void ScanItems(ImportItem rootItem, IEnumerable<IImportScanner> instances)
		{
			foreach (var instance in instances)
			{
				try
				{
					var childItem = instance.EnumerateItems();
					rootItem.AddChild(childItem);
				}
				catch (Exception ex)
				{
					// The error child's name is "Type: Message", for example
					// "System.IO.IOException: The device is not ready."
					rootItem.AddChild(new ImportItem {Name = "{0}: {1}".FormatInvariant(ex.GetType(), ex.Message)});
				}
			}
		}

		private IEnumerable<IImportScanner> GetScannerInstances(IEnumerable<Type> scanners)
		{
			var res = new List<IImportScanner>();

			foreach (var type in scanners)
			{
				try
				{
					// A type that does not implement IImportScanner gives null here, and ScanItems
					// then reports that null as an error child.
					var instance = Activator.CreateInstance(type) as IImportScanner;
					res.Add(instance);
				}
				catch (Exception ex)
				{
					Log.ErrorWithException(ex, ErrorCodes.Get("E6AMDTF"), type.FullName);
				}
			}

			return res;
		}

		private IEnumerable<Type> GetScannerTypes()
		{
			var res = new List<Type>
			{
				typeof(JalsavoImportScanner)
			};

			return res;
		}
	}
}
