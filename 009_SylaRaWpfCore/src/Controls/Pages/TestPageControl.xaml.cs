using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.WpfCore.Controls.Pages
{
    /// <summary>
    /// Interaction logic for TestPageControl.xaml
    /// </summary>
    [PageOptions("Test")]
    public partial class TestPageControl : IPageControl
    {
        /// <summary>
        /// Create an instance of the test page.
        /// Initialize controls.
        /// </summary>
        public TestPageControl()
        {
            // Unlike the other pages, this one takes no model.
            InitializeComponent();
        }

        // Destroy the page
        public void Destroy(DestroyReason reason, string details)
        {
        }

        /// <summary>
        /// Always returns true for this page.
        /// </summary>
        public bool CustomBackNavigation()
        {
            return true;
        }
    }
}
