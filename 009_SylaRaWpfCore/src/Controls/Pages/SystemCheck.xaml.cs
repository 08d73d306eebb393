/*
 * Registers a page under the key "SystemCheck". The constructor stores the page-manager model and
 * builds a view model before loading the XAML. The view model's constructor ignores the model it
 * is given, so the page holds no state beyond these two properties.
 */
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.WpfCore.Controls.Pages
{
    /// <summary>
    /// Interaction logic for SystemCheck.xaml
    /// </summary>
    [PageOptions("SystemCheck")]
    public partial class SystemCheck : IPageControl
    {
        /// <summary>
        /// Create an instance of the system check page.
        /// Initialize controls.
        /// </summary>
        public SystemCheck(PageMangerModel model)
        {
            Model = model;
            ViewModel = new SystemCheckViewModel(model);
            InitializeComponent();
        }

        public SystemCheckViewModel ViewModel { get; private set; }

        public PageMangerModel Model { get; set; }

        public void Destroy(DestroyReason reason, string details)
        {
        }

        /// <summary>
        /// This always answers true, whatever the page's state.
        /// </summary>
        public bool CustomBackNavigation()
        {
            return true;
        }
    }

    public class SystemCheckViewModel
    {
        public SystemCheckViewModel(PageMangerModel model)
        {

        }
    }
}
