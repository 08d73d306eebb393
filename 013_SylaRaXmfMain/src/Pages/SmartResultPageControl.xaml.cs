using System.Linq;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;
using SylaRa.Xmf.MainLib;

namespace SylaRa.Xmf.Main.Pages
{
    /// <summary>
    /// The short result view: the values of the latest measurement. The extended view is the
    /// MeasureResult page.
    /// </summary>
    [PageOptions("SmartResult")]
    public partial class SmartResultPageControl : IPageControl
    {
        public SmartResultPageControl(MainModel model)
        {
            DataContext = model.MeasurementResultModel.MeasurementItems.LastOrDefault();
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
