/*
 * Export settings that add nothing to the base class.
 */
namespace SylaRa.Xmf.Entities.Export
{
  public class BlankExportConfiguration : BaseExportConfiguration
  { }
}
