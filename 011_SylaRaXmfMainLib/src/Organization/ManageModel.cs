/*
 * A notifying model attached to a parent model, whose Destroy override does nothing.
 */
using SylaRa.Core.Models;

namespace SylaRa.Xmf.MainLib.Organization
{
    public class ManageModel : NotifyBaseModel
    {
        public ManageModel(IBaseModel parent) : base(parent)
        {
        }

        public override void Destroy(DestroyReason reason, string details)
        {
        }
    }
}
