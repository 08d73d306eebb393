/*
 * IExportConfiguration requires only ApplyDefaults; the helper class declares no members.
 */
using System.Xml.Serialization;


namespace SylaRa.Xmf.Entities.Export {
public interface IExportConfiguration
{
  void ApplyDefaults();
}
  public class ExportConfigurationHelper
	{
	}
}
