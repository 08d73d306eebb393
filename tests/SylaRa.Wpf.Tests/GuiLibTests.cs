/*
 * Runs view models and exporters against the fixture's shared MainModel without a UI. They cover
 * the Export page's measurement list with its statistics rows and check-based selection count, and
 * the type scan of system checks. They also cover CSV, Excel and Markdown export of imported or
 * simulated measurements. ExportAsThePage builds the selection the page offers, hands it to an
 * exporter and returns the written temporary file, which each test deletes. The result model is
 * shared, so tests that count exported rows clear it first.
 */
using System;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;
using SylaRa.Xmf.Export.Excel;
using SylaRa.Xmf.Export.Text;
using SylaRa.Xmf.GuiLib.Pages.Export;
using SylaRa.Xmf.MainLib;
using SylaRa.Xmf.MainLib.Import.Detectors;
using SylaRa.Xmf.MainLib.Import.Model;
using Xunit;

namespace SylaRa.Tests
{
    /// <summary>
    /// The 010 view models that run without WPF, on the MainLib tests' MainModel over the AppCore
    /// singleton.
    /// </summary>
    public class GuiLibTests : IClassFixture<MainLibFixture>
    {
        private readonly MainModel _main;

        public GuiLibTests(MainLibFixture fixture)
        {
            _main = fixture.Main;
        }

        /// <summary>
        /// A single 60° gloss value that feeds statistics, so each statistics row holds one value.
        /// </summary>
        private static IMeasurementItem Item(string name, double gloss)
        {
            var item = new MeasurementItem { Name = name };
            item.AddValue(new MeasurementValue { Name = "60°", Value = gloss, Statistics = true });
            return item;
        }

        [Fact]
        public void ExportListAddsStatisticsFromTwoMeasurementsWithOnlyAvgChecked()
        {
            var results = _main.MeasurementResultModel;
            results.Add(Item("a", 10), true);

            // one measurement: the list holds it alone. 010 builds the page's view model through
            // MainViewModel.CreateModelInstance, i.e. this constructor; MainViewModel itself needs
            // System.Speech, which Mono lacks.
            var single = new ExportPageViewModel(_main);
            // With one measurement no statistics rows are listed, and the lone item starts
            // checked.
            Assert.Equal(new[] { "a" }, single.Measurements.Select(m => m.Name));
            Assert.True(single.Measurements.Single().IsChecked);

            results.Add(Item("b", 30), true);
            var viewModel = new ExportPageViewModel(_main);
            var list = viewModel.Measurements;
            // With two measurements, one row per statistic follows the measurements, prefixed
            // "Statistics - ". The measurements and Avg start checked and the other statistics
            // unchecked, and Avg of 10 and 30 is 20.
            Assert.Equal(new[] { "a", "b", "Statistics - Avg", "Statistics - Min", "Statistics - Max", "Statistics - StdDev" }, list.Select(m => m.Name));
            Assert.Equal(new[] { false, false, true, true, true, true }, list.Select(m => m.IsStatistics));
            Assert.Equal(new[] { true, true, true, false, false, false }, list.Select(m => m.IsChecked));
            Assert.Equal(20.0, list[2].Values.Single().Value);
            // the prefix is the view model's own name: the statistics item keeps its name
            Assert.Equal("Avg", results.StatisticsModel.Statistics.First().Name);

            // counted from the start, then recounted on each check or uncheck
            Assert.Equal(3, viewModel.SelectionCount);
            // SelectionCount follows each IsChecked change: unchecking a takes 3 to 2, and
            // checking Min brings it back to 3.
            list[0].IsChecked = false;
            Assert.Equal(2, viewModel.SelectionCount);
            list[4].IsChecked = true;
            Assert.Equal(3, viewModel.SelectionCount);
        }

        [Fact]
        public void SystemCheckFindsItsChecksBesideAssembliesWhoseTypesCannotBeListed()
        {
            // GuiLib and WpfCore are loaded here, and Mono cannot list their WPF types
            Assert.NotNull(typeof(ExportPageViewModel).Assembly);
            // Constructing the model scans types and must still find the DataWedge check while
            // assemblies whose types cannot be listed are loaded.
            var model = new SylaRa.Xmf.MainLib.Environment.SystemCheckModel(_main);
            Assert.Contains(model.Checks.Keys, check => check.GetType().Name == "JalsavoDataWedgeCheck");
        }

        /// <summary>Exports what the Export page lists, with the page's own selection; returns the file.</summary>
        private string ExportAsThePage(IResultExportModule exporter, string format, string extension)
        {
            // A fresh view model gives the page's default selection: every measurement plus the
            // Avg statistic.
            var measurements = new ExportPageViewModel(_main).Measurements;
            // The GUID in the temporary file name keeps repeated runs from colliding.
            var data = new ExportData
            {
                FileName = Path.Combine(Path.GetTempPath(), "SylaRaExportPage" + Guid.NewGuid().ToString("N") + extension),
                Format = format,
                MeasurementItems = measurements.Where(item => !item.IsStatistics && item.IsChecked),
                StatisticsItems = measurements.Where(item => item.IsStatistics && item.IsChecked),
            };
            // The export configuration is created by the same exporter for this data.
            exporter.Export(data, exporter.CreateExportConfiguration(data), new ExportBranding { ProductName = "XMF", CompanyName = "Co", UserCompanyName = "User", ProductVersion = "1.0", ProductWebsite = "http://xmf.example" });
            return data.FileName;
        }

        [Fact]
        public void ImportedFilesExportToCsvUnderTheirFileNames()
        {
            _main.MeasurementResultModel.Clear();
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SylaRaImport" + Guid.NewGuid().ToString("N"))).FullName;
            string csv = null;
            try
            {
                var files = new[] { "m1.csv", "m2.csv" }.Select((name, i) =>
                {
                    var location = Path.Combine(dir, name);
                    // Each file carries a distinct gloss: 70 for m1 and 71 for m2.
                    File.WriteAllText(location, "Date=2020-03-10\nSerial No.=IQ-1\nGLOSS60=" + (70 + i) + "\n");
                    // The importer type is detected from the written file.
                    return new ImportItem { Name = name, Location = location, Importer = new ImportTypeDetector().GetImporterType(new FileInfo(location)) };
                }).ToList();
                _main.ImportModel.StartImport(files);

                csv = ExportAsThePage(new TextExporter(), "csv", ".csv");
                var lines = File.ReadAllLines(csv);
                // Header, two measurements and the Avg row make four tab-separated lines with
                // quoted fields; each imported item takes its file name as both its name and its
                // Name value.
                Assert.Equal(4, lines.Length);
                Assert.StartsWith("\"Measurement Name\"\t\"Name\"\t", lines[0]);
                Assert.StartsWith("\"m1.csv\"\t\"m1.csv\"\t", lines[1]);
                Assert.StartsWith("\"m2.csv\"\t\"m2.csv\"\t", lines[2]);
                Assert.StartsWith("\"Statistics - Avg\"\t\t", lines[3]);
            }
            finally
            {
                Directory.Delete(dir, true);
                if (csv != null)
                    File.Delete(csv);
            }
        }

        [Fact]
        public void SimulatedMeasurementsAreNamedTimedAndExportToExcelAndMarkdown()
        {
            var results = _main.MeasurementResultModel;
            results.Clear();
            // One second of slack keeps the lower bound below the creation time of the first
            // simulated item.
            var before = DateTime.Now.AddSeconds(-1);
            var simulate = _main.Core.Commands["XMF.Measure.StartSimulation"];
            simulate.Execute("JalsavoIq_Surface4");
            simulate.Execute("JalsavoIq_Firmware309_DataPlus2");

            var names = results.MeasurementItems.Select(item => item.Name).ToList();
            Assert.All(names, name => Assert.Matches("^Measurement [0-9]+$", name));
            // Simulated items are named "Measurement" plus a number, different for each item.
            Assert.NotEqual(names[0], names[1]);
            // the table's caption row is the "Name" value
            Assert.Equal(names, results.MeasurementItems.Select(item => item.Values.First().Value));
            Assert.All(results.MeasurementItems, item => Assert.InRange(item.Created, before, DateTime.Now));

            var xlsx = ExportAsThePage(new ExcelExporter(), "xlsx", ".xlsx");
            try
            {
                // The workbook holds a Measurements sheet, then one sheet per measurement, then
                // one for Avg.
                using (var package = new ExcelPackage(new FileInfo(xlsx)))
                    Assert.Equal(new[] { "Measurements", names[0], names[1], "Statistics - Avg" }, package.Workbook.Worksheets.Select(sheet => sheet.Name));
            }
            finally
            {
                File.Delete(xlsx);
            }

            var markdown = ExportAsThePage(new TextExporter(), "markdown", ".md");
            var lines = File.ReadAllLines(markdown);
            File.Delete(markdown);
            // Markdown lists the exported names in one table header row and gives each measurement
            // its own heading.
            Assert.Contains("| | " + names[0] + " | " + names[1] + " | Statistics - Avg |", lines);
            Assert.Contains("## " + names[1], lines);
        }
    }
}
