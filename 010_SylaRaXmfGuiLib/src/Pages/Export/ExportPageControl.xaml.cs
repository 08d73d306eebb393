/*
 * Exports the page's checked measurements to a file the user picks, in one of several formats.
 * Each click handler, or a matching spoken phrase, calls Export with a format tag, a save-dialog
 * filter, a flag for showing the configuration dialog and an exporter. Export asks for the target
 * file and builds an ExportData that splits checked items into measurement and statistics rows. It
 * then takes the exporter's configuration, overlays values stored in user settings, optionally
 * lets the user edit them, writes them back and runs the export with branding built from the
 * license. Speech phrases registered in the constructor are removed again in Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SylaRa.Xmf.MainLib.Localization;
using SylaRa.Core.Configuration;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Extensions;
using SylaRa.Core.Helper;
using Helper = SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;
using SylaRa.Xmf.Export.Excel;
using SylaRa.Xmf.Export.Text;
using SylaRa.Xmf.GuiLib.GuiCore;
using SylaRa.Xmf.MainLib;
using SylaRa.WpfCore.Dialogs;
using SylaRa.WpfCore.Pages;
using SylaRa.WpfCore.SpeechControl;
using Microsoft.Win32;

namespace SylaRa.Xmf.GuiLib.Pages.Export
{
    [PageOptions("Export")]
    internal partial class ExportPageControl : IPageControl
    {
        #region Data members

        /// <summary>
        /// Handle returned by SpeechReader.Add; Destroy passes it back to remove exactly this
        /// page's phrase set.
        /// </summary>
        private readonly string _speechId;
        private readonly MainViewModel _baseViewModel;

        #endregion // Data members

        #region Constructors

        public ExportPageControl(MainViewModel model)
        {
            _baseViewModel = model;
            // Created through the main view model so that Destroy can hand the same instance back
            // to DestroyModel.
            ViewModel = model.CreateModelInstance<ExportPageViewModel>();
            InitializeComponent();

            SpeechReader.Recognized += SpeechReaderRecognized;
            // These phrases must match the case labels in SpeechReaderRecognized exactly, or a
            // recognized phrase will do nothing.
            _speechId = SpeechReader.Add(new[] { "CSV", "CSV file", "excel", "microsoft excel", "text", "plain text" });
        }

        #endregion // Constructors

        #region Methods

        #region Implementation of IPageControl

        public ExportPageViewModel ViewModel { get; private set; }
        /// <summary>
        /// Full opacity for the "advanced" and "professional" editions, 0.4 for any other;
        /// MarkdownClick and ExcelClick gate on the same two editions.
        /// </summary>
        public double AdvancedFeatureOpacity
        {
            get { return _baseViewModel.Core.License.Edition == "advanced" || _baseViewModel.Core.License.Edition == "professional" ? 1.0 : 0.4; }
        }

        /// <summary>
        /// Undoes the constructor's speech subscription and registration before releasing the view
        /// model.
        /// </summary>
        public void Destroy(DestroyReason reason, string details)
        {
            SpeechReader.Recognized -= SpeechReaderRecognized;
            SpeechReader.Remove(_speechId);

            _baseViewModel.DestroyModel(ViewModel, reason, details);
        }

        public bool CustomBackNavigation()
        {
            return true;
        }
        #endregion // Implementation of IPageControl

        #region Private methods
        /// <summary>
        /// The match is exact and case-sensitive, and unlisted text is ignored; null sender and
        /// args are passed because the handlers do not read them.
        /// </summary>
        private void SpeechReaderRecognized(object sender, string text)
        {
            switch (text)
            {
                case "CSV":
                case "CSV file":
                    CsvClick(null, null);
                    break;
                case "excel":
                case "microsoft excel":
                    ExcelClick(null, null);
                    break;
                case "text":
                case "plain text":
                    PlainTextClick(null, null);
                    break;
            }
        }

        private void PlainTextClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Export("plain", "Text Files (*.txt)|*.txt|All Files (*.*)|*.*", false, new TextExporter());
        }

        private void MarkdownClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_baseViewModel.Core.License.Edition != "advanced" && _baseViewModel.Core.License.Edition != "professional")
            {
                MessageDialog.Show("This feature is only available in the Advanced version.");
                return;
            }

            Export("markdown", "Markdown Files (*.md)|*.md|All Files (*.*)|*.*", false, new TextExporter());
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or closed, which Export treats as the user
        /// aborting.
        /// </summary>
        private static string GetFileName(string filter)
        {
            var dialog = new SaveFileDialog() { Filter = filter };
            if (dialog.ShowDialog() != true)
                return null;

            return dialog.FileName;
        }

        /// <summary>
        /// Nothing is written to settings or disk unless a file name is chosen and, when
        /// showConfiguration is true, the configuration dialog is confirmed.
        /// </summary>
        private void Export(string format, string fileFilter, bool showConfiguration, IResultExportModule exporter)
        {
            // Without a MainModel parent the export is skipped after logging, before any dialog is
            // shown.
            var mainModel = _baseViewModel.ParentModel as MainModel;
            if (mainModel == null)
            {
                Log.ExceptionPrevent("MainModel is null");
                return;
            }

            var fileName = GetFileName(fileFilter);
            if (string.IsNullOrEmpty(fileName))
                return;

            // The Where queries are deferred, so checked state is read when the exporter
            // enumerates them. Unchecked items are never exported, and every plot image goes to
            // the same temp file name.
            var exportData = new ExportData()
            {
                FileName = fileName,
                Format = format,
                PlotImageFileName = System.IO.Path.Combine(_baseViewModel.Core.Paths.TempDirectory, "plot.png"),
                MeasurementItems = ViewModel.Measurements.Where(item => !item.IsStatistics && item.IsChecked),
                StatisticsItems = ViewModel.Measurements.Where(item => item.IsStatistics && item.IsChecked),
            };

            if (string.IsNullOrEmpty(exportData.FileName))
                return;

            // The exporter supplies defaults for this data; any stored user values then overwrite
            // them property by property.
            var configuration = exporter.CreateExportConfiguration(exportData);
            LoadPreviousConfiguration(configuration);

            // Only CsvClick passes true; cancelling here returns before the configuration is
            // saved.
            if (showConfiguration)
            {
                var dialog = new ExportConfigurationDialog(configuration);
                if (dialog.ShowDialog() != true)
                    return;
            }
            // Settings are saved before exporting, so the chosen values persist even if the export
            // itself fails.
            SaveConfiguration(configuration);

            var branding = CreateBranding();
            exporter.Export(exportData, configuration, branding);

            if (ViewModel.OpenFileAfterExport)
                ProcessHelper.Start(exportData.FileName);
            else
                MessageDialog.Show("Export done.");
        }

        /// <summary>
        /// Stores every public instance property under "ExportConfiguration.{type}.{property}"; a
        /// configuration type X with a property Y is stored under "ExportConfiguration.X.Y" in user
        /// scope.
        /// </summary>
        private void SaveConfiguration(IExportConfiguration configuration)
        {
            var configurationProperties = configuration.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var configurationProperty in configurationProperties)
            {
                _baseViewModel.Core.Settings.Set(
                    "ExportConfiguration.{0}.{1}".FormatInvariant(configuration.GetType().Name, configurationProperty.Name),
                    configurationProperty.GetValue(configuration), SettingsScope.User);
            }
        }

        /// <summary>
        /// Uses the same keys as SaveConfiguration; properties with no stored item keep the
        /// exporter's defaults.
        /// </summary>
        private void LoadPreviousConfiguration(IExportConfiguration configuration)
        {
            var configurationProperties = configuration.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var configurationProperty in configurationProperties)
            {
                var settingsItem = _baseViewModel.Core.Settings.Get("ExportConfiguration.{0}.{1}".FormatInvariant(configuration.GetType().Name, configurationProperty.Name), SettingsScope.User);
                if (settingsItem != null)
                {
                    try
                    {
                        // SetValue throws ArgumentException when the stored value does not fit the
                        // property or there is no setter; that one property is logged and skipped,
                        // and the rest still load.
                        configurationProperty.SetValue(configuration, settingsItem.Value);
                    }
                    catch (ArgumentException exception)
                    {
                        Log.ExceptionPrevent("{0} - {1}".FormatInvariant("E6MCDZM", exception.ToReadableString()));
                    }
                }
            }
        }

        private IExportBranding CreateBranding()
        {
            // Find the key and value pair with the key "Company"
            var companyMatch = _baseViewModel.Core.License.Attributes.FirstOrDefault(attr => attr.Key == "Company");

            // FirstOrDefault yields a pair with a null key when no "Company" attribute exists, so
            // the Key test maps that case to an empty string.
            var branding = new ExportBranding()
            {
                UserCompanyName = string.IsNullOrEmpty(companyMatch.Key) ? string.Empty : companyMatch.Value,
                CompanyName = _baseViewModel.Core.CompanyName,
                ProductName = _baseViewModel.Core.ApplicationName,
                ProductVersion = Helper.AsmData.Version,
                ProductWebsite = "https://product-site.example/",
            };
            return branding;
        }
        #endregion // Private methods

        #region Event methods
        /// <summary>
        /// CSV is the only format that opens the configuration dialog before exporting.
        /// </summary>
        private void CsvClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Export("csv", "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*", true, new TextExporter());
        }

        private void ExcelClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_baseViewModel.Core.License.Edition != "advanced" && _baseViewModel.Core.License.Edition != "professional")
            {
                MessageDialog.Show("This feature is only available in the Advanced version.");
                return;
            }

            Export("xlsx", "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*", false, new ExcelExporter());
        }

        /// <summary>
        /// Only shows a notice; no export runs.
        /// </summary>
        private void OnlyBasicVersionNotification(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageDialog.Show("This format is only supported in the Advanced version and is is currently in development.", _baseViewModel.Core.ApplicationName);
        }

        /// <summary>
        /// Uses the plain text exporter with the "csv-jalsavo" format tag and no configuration
        /// dialog.
        /// </summary>
        private void JalsavoCsvClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Export("csv-jalsavo", "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*", false, new TextExporter());
        }

        private void HtmlClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Export("html", "HTML Files (*.html;*.htm)|*.html;*.htm|All Files (*.*)|*.*", false, new TextExporter());
        }
        #endregion // Event methods

        #endregion // Methods
    }
}
