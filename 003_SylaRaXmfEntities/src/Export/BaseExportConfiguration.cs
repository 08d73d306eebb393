/*
 * Export settings base; both the constructor and ApplyDefaults run DefaultValueAttribute.Apply on
 * this instance, so the setup step can be repeated later.
 */
using SylaRa.GenericGui.Entities.Annotations;


namespace SylaRa.Xmf.Entities.Export
{
  public class BaseExportConfiguration : IExportConfiguration
  {
    protected BaseExportConfiguration()
    {
      DefaultValueAttribute.Apply(this);
    }


    public void ApplyDefaults()
    {
      DefaultValueAttribute.Apply(this);
    }
  }
}
