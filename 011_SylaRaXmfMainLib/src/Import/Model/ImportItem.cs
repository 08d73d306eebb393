/*
 * A mutable tree node describing something that can be imported: containers group children, and
 * leaves carry the importer type to use.
 */
using System;
using System.Collections.Generic;
using SylaRa.Xmf.Entities.Import;

namespace SylaRa.Xmf.MainLib.Import.Model
{
	public class ImportItem : IImportItem
	{
		#region public Properties
		public string Name { get; set; }
		public DateTime Date { get; set; }
		public string Location { get; set; }
		public bool IsContainer { get; set; }
		/// <summary>
		/// The list is created on first access, so Children is never null; AddChild adds without
		/// null or duplicate checks.
		/// </summary>
		public ICollection<IImportItem> Children => _children ?? (_children = new List<IImportItem>());

		public Type Importer { get; set; }
		#endregion

		#region members
		private ICollection<IImportItem> _children;

		#endregion

		#region public Methods

		public void AddChild(IImportItem item)
		{
			Children.Add(item);
		}

		#endregion
	}
}
