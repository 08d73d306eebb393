using System.CodeDom.Compiler;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;
using SylaRa.Xmf.GuiLib.GuiCore;
using SylaRa.Xmf.MainLib;

namespace SylaRa.Xmf.GuiLib.Pages.Administration
{
    /// <summary>
    /// Interaction logic for AdministrationHome.xaml.
    /// </summary>
    [PageOptions("AdministrationHome")]
    internal partial class AdministrationHome : IPageControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdministrationHome" /> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public AdministrationHome(MainViewModel model)
        {
            // Model is set before InitializeComponent so bindings see it when the XAML loads.
            Model = model;
            InitializeComponent();
        }

        public MainViewModel Model { get; private set; }

        /// <summary>
        /// Nothing to release; the page owns no model of its own.
        /// </summary>
        public void Destroy(DestroyReason reason, string details)
        {
        }

        /// <summary>
        /// Always true, so this page reports back navigation as handled by itself.
        /// </summary>
        public bool CustomBackNavigation()
        {
            return true;
        }
    }
}
