/*
 * Code-behind for the measurement result page, which joins a plot, a comparison table and a plot
 * menu to a MeasureResultViewModel obtained from the MainViewModel. The constructor wires the
 * commands that zoom or reset the plot, switch to the Import or Export page, refresh the table and
 * print. Exporting and printing both first save the plot as a PNG in the temp directory. Printing
 * writes an HTML export, loads it into an off-screen WebBrowser and starts the print dialog only
 * once that browser reports navigation.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using SylaRa.Core;
using SylaRa.Core.Commands;
using SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;
using SylaRa.Xmf.Export.Text;
using SylaRa.Xmf.GuiLib.GuiCore;
using OxyPlot;
using mshtml;

namespace SylaRa.Xmf.GuiLib.Pages.MeasurePages
{
    [PageOptions( "MeasureResult" )]
    partial class MeasureResultControl : IPageControl
    {
        public MeasureResultControl( MainViewModel model )
        {
            MainViewModel = model;
            // The view model comes from the main model, so Destroy hands it back to the same main
            // model for cleanup.
            ViewModel = model.CreateModelInstance<MeasureResultViewModel>();
            ViewModel.ResetView += ViewModelResetView;

            ResetViewCommand = new DelegateCommand( ResetViewExecute );
            ZoomInCommand = new DelegateCommand( ExecuteZoomInCommand );
            ZoomOutCommand = new DelegateCommand( ExecuteZoomOutCommand );
            ImportCommand = new DelegateCommand( ExecuteImportCommand );
            ExportCommand = new DelegateCommand( ExecuteExportCommand );
            RescanDevicesCommand = new DelegateCommand( ExecuteRescanDevicesCommand );
            PrintCommand = new DelegateCommand(ExecutePrintCommand);
            RefreshCommand = new DelegateCommand(ExecuteRefreshCommand);
            InitializeComponent();
            // PlotMenu exists only after InitializeComponent has run, so its data context can be
            // set only at this point.
            PlotMenu.DataContext = ViewModel;
        }

        public MainViewModel MainViewModel { get; private set; }
        public MeasureResultViewModel ViewModel { get; set; }
        public ICommand PrintCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public DelegateCommand ResetViewCommand { get; private set; }
        public DelegateCommand ZoomInCommand { get; private set; }
        public DelegateCommand ZoomOutCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand RescanDevicesCommand { get; private set; }
        /// <summary>
        /// The ResetView handler is removed first so the view model stops calling back into this
        /// control. Then the model is destroyed through the main model, and the table is torn down.
        /// </summary>
        public void Destroy(DestroyReason reason, string details)
        {
            ViewModel.ResetView -= ViewModelResetView;
            MainViewModel.DestroyModel( ViewModel, reason, details );
            ComparisonTable.Destroy( reason, details );
            ViewModel = null;
        }


        public bool CustomBackNavigation()
        {
            return true;
        }
        /// <summary>
        /// ZoomAllAxes treats a factor below 1 as zooming out, so 0.5 doubles the visible range.
        /// </summary>
        private void ExecuteZoomOutCommand( object context ) {
            Plot.ZoomAllAxes( 0.5 );
        }
        private void ExecuteZoomInCommand( object context ) {
            Plot.ZoomAllAxes( 2 );
        }
        private void ExecuteImportCommand( object context ) {
            ViewModel.Core.Commands["Core.Models.PageModel.SetPage"].Execute( "Import" );
        }
        private void ExecuteExportCommand( object context ) {
            // The Export page is shown only if the plot image was written, because SaveGraphImage
            // returns null on failure.
            var plotFile = SaveGraphImage();
            if ( string.IsNullOrEmpty( plotFile ) ) return;
            ViewModel.Core.Commands["Core.Models.PageModel.SetPage"].Execute( "Export" );
        }

        public string SaveGraphImage( string fileName = null )
        {
            // Without a file name, the image goes to plot.png in the temp directory, which is
            // created first if missing.
            var plotFile = fileName ?? Path.Combine( ViewModel.Core.Paths.TempDirectory, "plot.png" );
            FileHelper.CreateDirectoryIfNotExists( ViewModel.Core.Paths.TempDirectory );
            // The plot is always rendered at 1200 by 500 pixels, whatever its on-screen size.
            try { Plot.SaveBitmap( plotFile, 1200, 500 ); }
            catch ( Exception ex )
            {
                Log.Exception( ex, "Unable to save plot as image" );
                return null;
            }
            return plotFile;
        }


        /// <summary>
        /// Both parameters are optional so that the refresh command can call this handler with no
        /// arguments.
        /// </summary>
        void ViewModelResetView( object sender = null, EventArgs e = null ) {
            ComparisonTable.RebuildTable(null,false);
        }
        void ResetViewExecute( object o ) { Plot.ResetAllAxes(); }

        void MeasureResultControlLoaded( object sender, RoutedEventArgs e ) {
            ViewModel.ControlInitialized();
        }

        void ExecuteRescanDevicesCommand( object obj )
        {
        }

        void ExecuteRefreshCommand( object context )
        {
            ViewModelResetView(); 
        }

        private void ExecutePrintCommand( object context )
        {
            var exporter = new TextExporter();
            // PlotImageFileName is null when the plot image could not be saved.
            var data = new ExportData
            {
                MeasurementItems = ViewModel.MeasurementItems,
                PlotImageFileName = SaveGraphImage(),
                FileName = System.IO.Path.Combine(ViewModel.Core.Paths.TempDirectory, "export-to-print.htm"),
                Format = "html",
                StatisticsItems = ViewModel.ResultModel.StatisticsModel.Statistics
            };

            var config = new BlankExportConfiguration();
            // When no Company attribute exists, FirstOrDefault yields a default pair whose Key is
            // null, so the user company name falls back to an empty string.
            var attr =
                ViewModel.Core.License.Attributes.FirstOrDefault(
                    attrItem => attrItem.Key == "Company");
            var branding = new ExportBranding
            {
                UserCompanyName = string.IsNullOrEmpty(attr.Key) ? string.Empty : attr.Value,
                CompanyName = ViewModel.Core.CompanyName,
                ProductName = ViewModel.Core.ApplicationName,
                ProductVersion = AsmData.Version,
            };

            exporter.Export(data, config, branding);

             // Print out
            var webBrowserForPrinting = new WebBrowser();
            webBrowserForPrinting.Navigated += WebBrowserForPrinting_Navigated;
            // The exported HTML is read back and loaded as a string, and printing waits for the
            // Navigated event because the document is not ready before it fires.
            webBrowserForPrinting.NavigateToString(FileHelper.ReadTextFromFile(data.FileName));
        }

        private void WebBrowserForPrinting_Navigated(object sender, NavigationEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;
            if (wb == null) return;
            IHTMLDocument2 doc = wb.Document as IHTMLDocument2;
            if (doc == null) return;
            // Calling execCommand with showUI set to true opens the print dialog rather than
            // printing silently.
            doc.execCommand("Print", true, null);
        }
    }
}
