/*
 * Code-behind for the driver page, registered as page "Driver"; it holds no state, its Destroy
 * does nothing and CustomBackNavigation always returns true.
 */
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.Xmf.GuiLib.Pages.Drivers
{
    /// <summary>
    /// Interaction logic for DriverPageControl.xaml
    /// </summary>
    [PageOptions("Driver")]    
    internal partial class DriverPageControl : IPageControl
    {
        public DriverPageControl()
        {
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
