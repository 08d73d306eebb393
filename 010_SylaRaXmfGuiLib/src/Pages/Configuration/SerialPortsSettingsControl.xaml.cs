using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace SylaRa.Xmf.GuiLib.Pages.Configuration
{
    /// <summary>
    /// Interaction logic for SerialPortsSettingsControl.xaml
    /// </summary>
    internal partial class SerialPortsSettingsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SerialPortsSettingsControl"/> class.
        /// </summary>
        public SerialPortsSettingsControl()
        {
            // Has no model; any data binding must come from the inherited DataContext.
            InitializeComponent();
        }
    }
}
