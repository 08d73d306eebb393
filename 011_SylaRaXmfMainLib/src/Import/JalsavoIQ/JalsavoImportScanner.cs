/*
 * Walks every logical drive and builds a three-level item tree: one container per device DATA
 * folder, one per batch subfolder, and one leaf per CSV file. Each leaf is tagged with
 * JalsavoIqDataIdImporter. A drive counts as a device only when it has both a CONFIG and a DATA
 * folder at its root. Directory errors such as denied access are not caught here and surface to
 * the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SylaRa.Xmf.Entities.Import;
using SylaRa.Xmf.MainLib.Import.Model;

namespace SylaRa.Xmf.MainLib.Import.JalsavoIQ
{
	class JalsavoImportScanner : IImportScanner
	{
		#region Implementation of IImportScanner

		public IImportItem EnumerateItems()
		{
			// Create resulting type
			var rootItem = new ImportItem
			{
				IsContainer = true,
				Name = "JalsavoIQ"
			};

			// Get all drives
			IEnumerable<string> dataDirs = Directory.GetLogicalDrives()
				.Where(drive => Directory.Exists(Path.Combine(drive, "CONFIG")))
				.Select(drive => Path.Combine(drive, "DATA"))
				.Where(dataPath => Directory.Exists(dataPath));

			// For drive "E:\" the test path is "E:\CONFIG", and the device item's name and
			// location are "E:\DATA"; the drive query is lazy and runs here.
			foreach (var dataDir in dataDirs)
			{
				// Add item for each device
				var deviceItem = new ImportItem
				{
					IsContainer = true,
					Name = dataDir,
					Location = dataDir,
				};

				rootItem.AddChild(deviceItem);

				// Find all batches
				EnumerateBatches(dataDir, deviceItem);
			}

			// Return Device item containing sub items
			return rootItem;
		}

		private static void EnumerateBatches(string folder, ImportItem deviceItem)
		{
			// Only direct subfolders of DATA become batches; deeper folders are not visited.
			var batchFolders = Directory.GetDirectories(folder, "*.*");

			foreach (var batchFolder in batchFolders)
			{
				// Add item for each batch
				var batchItem = new ImportItem
				{
					IsContainer = true,
					Location = batchFolder,
					Name = Path.GetFileName(batchFolder),
					Date = Directory.GetCreationTime(batchFolder),
				};

				// Add under device
				deviceItem.AddChild(batchItem);

				// Find all batch items
				EnumerateBatchItems(batchFolder, batchItem);
			}
		}

		private static void EnumerateBatchItems(string folder, ImportItem batchItem)
		{
			// The stats.csv exclusion ignores case. The "*.csv" pattern is matched by the file
			// system search, which on Windows also matches longer extensions that start with csv.
			var batchItems = Directory.GetFiles(folder, "*.csv")
				.Where(name => (Path.GetFileName(name) ?? string.Empty).ToLowerInvariant() != "stats.csv");
         
			foreach (var fileName in batchItems)
			{
				// Add item for each file
				var importItem = new ImportItem
				{
					IsContainer = false,
					Location = fileName,
					Name = Path.GetFileName(fileName),
					Date = File.GetCreationTime(fileName),
					Importer = typeof(JalsavoIqDataIdImporter)
				};

				// Add under batch
				batchItem.AddChild(importItem);
			}
		
		}
		#endregion
	}
}
