/*
 * Binds the page to the latest measurement item and rebinds it whenever MeasurementResultModel
 * raises MeasurementItemsChanged. The subscription made in the constructor is removed in Destroy.
 * The extended-view button switches pages through the page-setting command registered with the
 * core.
 */
using System;
using System.Linq;
using System.Windows;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;
using SylaRa.Xmf.MainLib;
using SylaRa.Xmf.MainLib.Measurement;

namespace SylaRa.Xmf.Main.Pages
{
    /// <summary>
    /// The short result view: the values of the latest measurement. The extended view is the
    /// MeasureResult page. It follows the results as they change.
    /// </summary>
    [PageOptions("SmartResult")]
    public partial class SmartResultPageControl : IPageControl
    {
        private readonly MainModel _model;
        private readonly MeasurementResultModel _results;

        public SmartResultPageControl(MainModel model)
        {
            _model = model;
            _results = model.MeasurementResultModel;
            _results.MeasurementItemsChanged += ResultsChanged;
            // With no results this is null and the bindings stay empty. After the last item is
            // deleted, the page moves on to the one before it.
            DataContext = _results.MeasurementItems.LastOrDefault();
            InitializeComponent();
        }

        private void ResultsChanged(object sender, EventArgs e)
        {
            DataContext = _results.MeasurementItems.LastOrDefault();
        }

        private void ExtendedViewClick(object sender, RoutedEventArgs e)
        {
            _model.Core.Commands["Core.Models.PageModel.SetPage"].Execute("MeasureResult");
        }

        public void Destroy(DestroyReason reason, string details)
        {
            // Without this the results model would keep the page referenced and keep updating it
            // after it closes.
            _results.MeasurementItemsChanged -= ResultsChanged;
        }

        public bool CustomBackNavigation()
        {
            return true;
        }
    }
}
