using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.Xmf.Main.Pages
{
    /// <summary>
    /// The home page: the big measurement button, the main page buttons, the info text and the
    /// permanent status texts of the page model.
    /// </summary>
    [PageOptions("Home")]
    public partial class HomePageControl : IPageControl
    {
        public HomePageControl(PageMangerModel model)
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
