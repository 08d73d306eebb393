using System.Windows;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;
using SylaRa.Xmf.MainLib;

namespace SylaRa.Xmf.Main.Pages
{
    /// <summary>
    /// The devices of the measure model with their state; the check box is the wish to connect.
    /// Results leads on to the result page without a device, as received data does.
    /// </summary>
    [PageOptions("DeviceSelect")]
    public partial class DeviceSelectPageControl : IPageControl
    {
        private readonly MainModel _model;

        public DeviceSelectPageControl(MainModel model)
        {
            _model = model;
            DataContext = model;
            InitializeComponent();
        }

        private void ResultsClick(object sender, RoutedEventArgs e)
        {
            _model.ProceedToResultPage();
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
