/*
 * Describes a node in a tree of import sources: container items hold children, and Importer gives
 * the type that reads the item.
 */
using System;
using System.Collections.Generic;


namespace SylaRa.Xmf.Entities.Import {
public interface IImportItem
{
  string Name { get; }

  DateTime Date { get; }
  string Location { get; }

  bool IsContainer { get; }

  ICollection<IImportItem> Children { get; }

  Type Importer { get; }
}
}
