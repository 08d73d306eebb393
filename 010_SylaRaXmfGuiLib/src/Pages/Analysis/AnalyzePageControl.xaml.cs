/*
 * Code-behind for the "Analyze" page. It stores the shared main view model it receives in a
 * settable Model property before loading the XAML.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using SylaRa.Xmf.GuiLib.GuiCore;
using PageOptionsAttribute = SylaRa.Core.Models.PageOptionsAttribute;

namespace SylaRa.Xmf.GuiLib.Pages.Analysis
{
    /// <summary>
    /// Interaction logic for AnalyzePageControl.xaml
    /// </summary>
    [PageOptions("Analyze")]
    partial class AnalyzePageControl
    {
        public AnalyzePageControl(MainViewModel model)
        {
            Model = model;
            InitializeComponent();
        }

        public MainViewModel Model { get; set; }
    }
}
