using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.Xmf.Main.Pages
{
    /// <summary>
    /// The devices of the measure model with their state; the check box is the wish to connect.
    /// </summary>
    [PageOptions("DeviceSelect")]
    public partial class DeviceSelectPageControl : IPageControl
    {
        public DeviceSelectPageControl(PageMangerModel model)
        {
            DataContext = model;
            InitializeComponent();
        }

        public void Destroy(DestroyReason reason, string details)
        {
        }

        public bool CustomBackNavigation()
        {
            return true;
        }
    }
}
