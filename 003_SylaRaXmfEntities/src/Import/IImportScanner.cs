/*
 * Scanning returns a single root IImportItem rather than a flat list.
 */
namespace SylaRa.Xmf.Entities.Import
{
  public interface IImportScanner
  {
    IImportItem EnumerateItems();
  }
}
