using System.Windows;
using Microsoft.Win32;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.Xmf.Main.Pages
{
    /// <summary>
    /// The licence page: state, licensee, expiry, attributes and machine identifier of the
    /// licence handler; a licence is imported and removed through the commands it registers.
    /// </summary>
    [PageOptions("License")]
    public partial class LicensePageControl : IPageControl
    {
        private readonly PageMangerModel _model;

        public LicensePageControl(PageMangerModel model)
        {
            _model = model;
            DataContext = model;
            InitializeComponent();
        }

        private void ImportClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "License (*.xml)|*.xml|*.*|*.*" };
            if (dialog.ShowDialog() == true)
            {
                _model.Core.Commands["Core.Licensing.ImportLicense"].Execute(dialog.FileName);
            }
        }

        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            _model.Core.Commands["Core.Licensing.RemoveLicense"].Execute(null);
        }

        private void GetLicenseClick(object sender, RoutedEventArgs e)
        {
            _model.Core.Commands["License.Get"].Execute(null);
        }

        private void RestartClick(object sender, RoutedEventArgs e)
        {
            _model.Core.Commands["Application.Restart"].Execute(null);
        }

        public void Destroy(DestroyReason reason, string details)
        {
        }

        public bool CustomBackNavigation()
        {
            return true;
        }
    }

    /// <summary>
    /// The page GoHome opens while the licence is not valid: the licence page under its own id.
    /// </summary>
    [PageOptions("InvalidLicense")]
    public class InvalidLicensePageControl : LicensePageControl
    {
        public InvalidLicensePageControl(PageMangerModel model)
            : base(model)
        {
        }
    }
}
