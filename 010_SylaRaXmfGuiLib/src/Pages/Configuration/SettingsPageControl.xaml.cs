using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using SylaRa.WpfCore.Pages;
using SylaRa.Xmf.GuiLib.GuiCore;
using SylaRa.Xmf.GuiLib.Properties;
using PageOptionsAttribute = SylaRa.Core.Models.PageOptionsAttribute;

namespace SylaRa.Xmf.GuiLib.Pages.Configuration
{
    /// <summary>
    /// Interaction logic for SettingsPageControl.xaml
    /// </summary>
    [PageOptions("Settings")]
    internal partial class SettingsPageControl : IPageControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPageControl"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public SettingsPageControl(MainViewModel model)
        {
            // Set before InitializeComponent so bindings to MainViewModel resolve on load.
            MainViewModel = model;
            InitializeComponent();
        }

        public MainViewModel MainViewModel { get; private set; }

        /// <summary>
        /// Empty because this page creates no model that needs destroying.
        /// </summary>
        public void Destroy(SylaRa.Core.Models.DestroyReason reason, string details)
        {
        }

        /// <summary>
        /// Returning true tells the navigation host this page handles back navigation itself.
        /// </summary>
        public bool CustomBackNavigation()
        {
            return true;
        }
    }
}
