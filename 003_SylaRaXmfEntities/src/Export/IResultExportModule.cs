/*
 * An exporter builds a configuration for given data, then writes the data with a configuration and
 * branding.
 */
using SylaRa.Xmf.Entities.Export;


namespace SylaRa.Xmf.Entities.Export
{
  public interface IResultExportModule
  {
    void Export(IExportData data, IExportConfiguration configuration, IExportBranding branding);

    IExportConfiguration CreateExportConfiguration(IExportData data);
  }
}
