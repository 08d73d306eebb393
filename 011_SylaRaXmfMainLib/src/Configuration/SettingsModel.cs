/*
 * Holds configuration state for a MainModel parent, which it passes to the NotifyBaseModel base
 * and also keeps privately; Destroy releases nothing.
 */
using SylaRa.Core.Models;

namespace SylaRa.Xmf.MainLib.Configuration
{
	public class SettingsModel : NotifyBaseModel
	{
		private MainModel ParentModel { get; set; }

		public SettingsModel(MainModel mainModel) : base(mainModel)
		{
			ParentModel = mainModel;
		}

		public override void Destroy(DestroyReason reason, string details)
		{
		}
	}
}
