/*
 * Turns an import item, a single string or a string array into measurement items; each overload
 * also gets an errors collection from the caller.
 */
using System.Collections.Generic;

namespace SylaRa.Xmf.Entities.Import {
public interface IImporter
{
  ICollection<IMeasurementItem> Import(IImportItem importItem, ICollection<string> errors);

  ICollection<IMeasurementItem> Import(string data, ICollection<string> errors);

  ICollection<IMeasurementItem> Import(string[] data, ICollection<string> errors);
}
}
