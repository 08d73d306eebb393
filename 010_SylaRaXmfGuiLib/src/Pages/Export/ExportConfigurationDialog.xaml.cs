/*
 * Modal dialog that edits an IExportConfiguration through the GuiPresenter element from its
 * markup. The configuration becomes the presenter's model. Default resets it, OK applies the edits
 * and closes with a true result, and Cancel closes with false without applying.
 */
using System.Windows;
using System.Windows.Input;

using SylaRa.Core.Commands;
using SylaRa.Xmf.Entities.Export;

namespace SylaRa.Xmf.GuiLib.Pages.Export
{
    /// <summary>
    /// Interaction logic for ExportConfigurationDialog.xaml
    /// </summary>
    public partial class ExportConfigurationDialog
    {
        public ExportConfigurationDialog(IExportConfiguration configuration)
        {
            // The commands are created before InitializeComponent, so they already exist when the
            // markup's bindings read them; these properties raise no change notification.
            OkCommand = new DelegateCommand(ExecuteOkCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            DefaultCommand = new DelegateCommand(ExecuteDefaultCommand);

            InitializeComponent();
            GuiPresenter.Model = configuration;
        }

        public ICommand DefaultCommand { get; set; }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        private void ExecuteDefaultCommand(object context)
        {
            GuiPresenter.ResetToDefault();
        }

        private void ExecuteCancelCommand(object context)
        {
            DialogResult = false;
            Close();
        }

        private void ExecuteOkCommand(object context)
        {
            GuiPresenter.Apply();
            DialogResult = true;
            Close();
        }
    }
}
