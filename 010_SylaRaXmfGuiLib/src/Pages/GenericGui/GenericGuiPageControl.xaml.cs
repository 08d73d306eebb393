/*
 * Page control marked with PageOptions "GenericGui"; its code-behind only builds the markup
 * content.
 */
using System.Windows.Controls;

using SylaRa.Core.Models;

namespace SylaRa.Xmf.GuiLib.Pages.GenericGui
{
    /// <summary>
    /// Interaction logic for GenericGuiPageControl.xaml
    /// </summary>
    [PageOptions("GenericGui")]
    internal partial class GenericGuiPageControl : UserControl
    {
        public GenericGuiPageControl()
        {
            InitializeComponent();
        }
    }
}
