/*
 * Runs each result exporter end to end on one fixed data set and checks the files it writes. Data
 * builds two measurements and one statistics item. Export asks the module for its configuration,
 * lets a test change it, exports with the shared branding and reads the target file back. Lines
 * and Setting help compare text and reach configuration properties. Each test instance gets its
 * own temporary folder, created in the constructor and deleted with its contents in Dispose, so
 * the files a test counts come only from that test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;
using SylaRa.Xmf.Export.Excel;
using SylaRa.Xmf.Export.Text;
using Xunit;

namespace SylaRa.Tests
{
    public class ExportTests : IDisposable
    {
        // A 1x1 PNG the HTML page embeds as its plot.
        private const string PlotPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "SylaRaExport" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The ampersand in UserCompanyName lets the HTML test check encoding, and ProductName
        /// feeds the titles that the Excel, plain, HTML and Markdown tests assert.
        /// </summary>
        private readonly ExportBranding _branding = new ExportBranding { ProductName = "XMF", UserCompanyName = "A & B", CompanyName = "Co", ProductVersion = "1.0", ProductWebsite = "http://xmf.example" };

        public ExportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static MeasurementItem Item(string name, params MeasurementValue[] values)
        {
            var item = new MeasurementItem { Name = name };
            foreach (var value in values)
            {
                item.AddValue(value);
            }
            return item;
        }

        /// <summary>
        /// Three points with X at 25, 30 and 35. They give the Excel chart its rows 8 to 10 and the
        /// jalsavo files their three point lines.
        /// </summary>
        private static MeasurementSeries Series()
        {
            var series = new MeasurementSeries { Title = "Curve" };
            series.AddPoint(new SeriesPoint { ValueX = 25, ValueY = 1 });
            series.AddPoint(new SeriesPoint { ValueX = 30, ValueY = 2.5 });
            series.AddPoint(new SeriesPoint { ValueX = 35, ValueY = 3 });
            return series;
        }

        /// <summary>Two measurements with a series each and one statistics item.</summary>
        private ExportData Data(string format, string fileName)
        {
            // Gloss20 is on M1 with a DisplayValue and on M2 without one, so HTML and Markdown
            // show '12.5 GU' for M1 but '14' for M2. Haze is Unimportant, and Gloss60 is Important
            // and exists only on M2, which fixes the overview row order and leaves empty M1 cells.
            var m1 = Item("M1",
                new MeasurementValue { Name = "Gloss20", SourceName = "G20", Value = 12.5, DisplayValue = "12.5 GU" },
                new MeasurementValue { Name = "Haze", SourceName = "HZ", Value = 3.0, Significance = MeasurementValueSignificance.Unimportant });
            m1.Series.Add(Series());
            var m2 = Item("M2",
                new MeasurementValue { Name = "Gloss60", SourceName = "G60", Value = 60.0, Significance = MeasurementValueSignificance.Important },
                new MeasurementValue { Name = "Gloss20", SourceName = "G20", Value = 14.0 },
                new MeasurementValue { Name = "Haze", SourceName = "HZ", Value = 4.0, Significance = MeasurementValueSignificance.Unimportant });
            m2.Series.Add(Series());
            var mean = Item("Mean Value", new MeasurementValue { Name = "Gloss20", SourceName = "G20", Value = 13.25, DisplayValue = "13.25", Statistics = true });
            return new ExportData
            {
                Format = format,
                FileName = Path.Combine(_dir, fileName),
                MeasurementItems = new IMeasurementItem[] { m1, m2 },
                StatisticsItems = new IMeasurementItem[] { mean }
            };
        }

        /// <summary>
        /// The callback runs after the defaults are built and before export, so it can override
        /// them. The method returns null when nothing is written at data.FileName, as with the
        /// jalsavo format, which writes per-item files beside it.
        /// </summary>
        private string Export(IResultExportModule module, ExportData data, Action<IExportConfiguration> change = null)
        {
            var configuration = module.CreateExportConfiguration(data);
            change?.Invoke(configuration);
            module.Export(data, configuration, _branding);
            return File.Exists(data.FileName) ? File.ReadAllText(data.FileName) : null;
        }

        private static string[] Lines(string text)
        {
            // Carriage returns are stripped so expectations hold for either line ending. Empty
            // lines are dropped, so indices into the result count only non-blank lines.
            return text.Replace("\r", string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Sets the property first when value is not null, then reads it, so a property cannot be
        /// set to null through this helper.
        /// </summary>
        private static object Setting(IExportConfiguration configuration, string name, object value = null)
        {
            var property = configuration.GetType().GetProperty(name);
            if (value != null)
            {
                property.SetValue(configuration, value);
            }
            return property.GetValue(configuration);
        }

        [Fact]
        public void Excel_WritesOverviewAndOneSheetPerItemWithChart()
        {
            var data = Data("excel", "out.xlsx");
            Export(new ExcelExporter(), data);

            using (var package = new ExcelPackage(new FileInfo(data.FileName)))
            {
                var sheets = package.Workbook.Worksheets;
                Assert.Equal(new[] { "Measurements", "M1", "M2", "Mean Value" }, sheets.Select(s => s.Name));

                var overview = sheets["Measurements"];
                Assert.Equal("XMF Measurements", overview.Cells[1, 1].Value);
                Assert.Equal(new object[] { "M1", "M2", "Mean Value" }, new[] { overview.Cells[3, 2].Value, overview.Cells[3, 3].Value, overview.Cells[3, 4].Value });
                // Important first, then Regular, then Unimportant.
                Assert.Equal(new object[] { "Gloss60", "Gloss20", "Haze" }, new[] { overview.Cells[4, 1].Value, overview.Cells[5, 1].Value, overview.Cells[6, 1].Value });
                Assert.Null(overview.Cells[4, 2].Value);
                Assert.Equal(60.0, overview.Cells[4, 3].Value);
                Assert.Equal(12.5, overview.Cells[5, 2].Value);
                Assert.Equal(13.25, overview.Cells[5, 4].Value);
                Assert.Equal(4.0, overview.Cells[6, 3].Value);

                // Item sheet layout: name in row 1, value names in row 3 with values in row 4,
                // series title in row 6, axis header in row 7, and points from row 8 with X in
                // column A and Y in column B. Row 11 is empty because the series has three points.
                var m1 = sheets["M1"];
                Assert.Equal("M1", m1.Cells[1, 1].Value);
                Assert.Equal("Gloss20", m1.Cells[3, 1].Value);
                Assert.Equal(12.5, m1.Cells[4, 1].Value);
                Assert.Equal("Haze", m1.Cells[3, 2].Value);
                Assert.Equal("Curve", m1.Cells[6, 1].Value);
                Assert.Equal("X", m1.Cells[7, 1].Value);
                Assert.Equal(25.0, m1.Cells[8, 1].Value);
                Assert.Equal(3.0, m1.Cells[10, 2].Value);
                Assert.Null(m1.Cells[11, 1].Value);

                var chart = Assert.IsAssignableFrom<ExcelChart>(Assert.Single(m1.Drawings));
                Assert.Equal(eChartType.Line, chart.ChartType);
                var series = Assert.Single(chart.Series.Cast<ExcelChartSerie>());
                // The chart reads the same three point rows, Y from column B and X from column A,
                // and takes its name from the series title cell.
                Assert.Equal("'M1'!$B$8:$B$10", series.Series);
                Assert.Equal("'M1'!$A$8:$A$10", series.XSeries);
                Assert.Equal("'M1'!A6", series.HeaderAddress.Address);

                Assert.Empty(sheets["Mean Value"].Drawings);
                Assert.Equal(13.25, sheets["Mean Value"].Cells[4, 1].Value);
            }
        }

        [Fact]
        public void Csv_DefaultsGiveVerticalTable_AndSettingsChangeIt()
        {
            var exporter = new TextExporter();
            var data = Data("csv", "out.csv");
            var configuration = exporter.CreateExportConfiguration(data);
            // CsvConfiguration is internal: its settings are read and set as the GUI does, by reflection.
            Assert.Equal("CsvConfiguration", configuration.GetType().Name);
            Assert.Equal(new object[] { true, true, "\t", ".", string.Empty },
                new[] { "GenerateHeader", "VerticalOrientation", "CellSeparator", "DecimalSeparator", "ThousandsSeparator" }.Select(n => Setting(configuration, n)));

            // In vertical layout the columns are value names in first-seen order (Gloss20 and Haze
            // from M1, then Gloss60 from M2). Numbers are quoted with two decimals, and a missing
            // value is an empty unquoted field, hence the trailing tabs.
            Assert.Equal(new[]
            {
                "\"Measurement Name\"\t\"Gloss20\"\t\"Haze\"\t\"Gloss60\"",
                "\"M1\"\t\"12.50\"\t\"3.00\"\t",
                "\"M2\"\t\"14.00\"\t\"4.00\"\t\"60.00\"",
                "\"Mean Value\"\t\"13.25\"\t\t"
            }, Lines(Export(exporter, data)));

            // Horizontal layout transposes the table into one row per value name and one column
            // per item, using the chosen separators, so 12.5 becomes 12,50.
            Assert.Equal(new[]
            {
                "\"Measurement Name\";\"M1\";\"M2\";\"Mean Value\"",
                "\"Gloss20\";\"12,50\";\"14,00\";\"13,25\"",
                "\"Haze\";\"3,00\";\"4,00\";",
                "\"Gloss60\";;\"60,00\";"
            }, Lines(Export(exporter, data, c =>
            {
                Setting(c, "VerticalOrientation", false);
                Setting(c, "CellSeparator", ";");
                Setting(c, "DecimalSeparator", ",");
            })));

            // a value name twice on one item: the first one is written, as horizontally
            ((MeasurementItem)data.MeasurementItems.First()).AddValue("Haze", 9.0);
            // This runs last because it alters the shared data. M1 still shows 3.00 for Haze, not
            // 9.00.
            Assert.Equal("\"M1\"\t\"12.50\"\t\"3.00\"\t", Lines(Export(exporter, data))[1]);
        }

        [Fact]
        public void CsvJalsavo_WritesOneFilePerItemWithSourceNamesAndPoints()
        {
            var data = Data("csv-jalsavo", "out.csv");
            Export(new TextExporter(), data);

            // Files take the target's base name plus a three-digit 1-based index for measurement
            // items, or the item name without spaces for statistics items. Ordinal sorting puts
            // digits before 'M', and out.csv itself is not created.
            Assert.Equal(new[] { "out-001.csv", "out-002.csv", "out-MeanValue.csv" },
                Directory.GetFiles(_dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // Each file has a header line, then SourceName and a two-decimal value for each value
            // in item order, then one line per series point. X values 25, 30 and 35 are expected
            // as +5.00, +10.00 and +15.00, with Y unchanged.
            Assert.Equal(new[] { "##01,##01", "G20,12.50", "HZ,3.00", "+5.00,1.00", "+10.00,2.50", "+15.00,3.00" },
                Lines(File.ReadAllText(Path.Combine(_dir, "out-001.csv"))));
            Assert.Equal(new[] { "##01,##01", "G60,60.00", "G20,14.00", "HZ,4.00", "+5.00,1.00", "+10.00,2.50", "+15.00,3.00" },
                Lines(File.ReadAllText(Path.Combine(_dir, "out-002.csv"))));
            Assert.Equal(new[] { "##01,##01", "G20,13.25" },
                Lines(File.ReadAllText(Path.Combine(_dir, "out-MeanValue.csv"))));
        }

        [Fact]
        public void Plain_ListsEveryItemWithItsValues()
        {
            var text = Export(new TextExporter(), Data("plain", "out.txt"));

            Assert.StartsWith("=== XMF Measurements ===", text);
            Assert.Contains("http://xmf.example", text);
            var lines = Lines(text);
            Assert.Equal(3, lines.Count(l => l.StartsWith("Name: ", StringComparison.Ordinal)));
            Assert.Contains("Name: Mean Value", lines);
            // The plain format writes Value, not DisplayValue, using the current UI culture's
            // default formatting, so the expectation is formatted the same way; 60 prints as '60'
            // in any culture.
            Assert.Contains(string.Format(CultureInfo.CurrentUICulture, "Gloss20: {0}", 12.5), lines);
            Assert.Contains(string.Format(CultureInfo.CurrentUICulture, "Gloss20: {0}", 13.25), lines);
            Assert.Contains("Gloss60: 60", lines);
        }

        [Fact]
        public void Html_WritesEncodedSummaryTableAndEmbedsPlot()
        {
            var data = Data("html", "out.html");
            data.PlotImageFileName = Path.Combine(_dir, "plot.png");
            File.WriteAllBytes(data.PlotImageFileName, Convert.FromBase64String(PlotPng));

            var html = Export(new TextExporter(), data);

            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("<title>Measurements - XMF - A &amp; B</title>", html);
            Assert.Contains("<thead><tr><td></td><td>M1</td><td>M2</td><td>Mean Value</td></tr></thead>", html);
            // Rows follow the overview order with Important first, value names are bold, and a
            // missing value is an empty cell.
            Assert.Contains("<tr><td><strong>Gloss60</strong></td><td></td><td>60</td><td></td></tr>", html);
            Assert.Contains("<tr><td><strong>Gloss20</strong></td><td>12.5 GU</td>", html);
            Assert.Contains("<img src=\"data:image/png;base64," + PlotPng + "\"", html);
            Assert.EndsWith("</div></body></html>", html);
        }

        [Fact]
        public void Markdown_WritesSummaryTableAndOneTablePerItem()
        {
            var lines = Lines(Export(new TextExporter(), Data("markdown", "out.md")));

            Assert.Equal("# XMF Measurements", lines[0]);
            Assert.Equal("| | M1 | M2 | Mean Value |", lines[2]);
            Assert.Equal("| :--- | ---: | ---: | ---: |", lines[3]);
            // Each value cell is the value followed by ' |', so an empty value leaves only the
            // separator.
            Assert.Equal("| **Gloss60** | |60 | |", lines[4]);
            Assert.Equal("| **Gloss20** |12.5 GU |14 |13.25 |", lines[5]);
            var m1 = Array.IndexOf(lines, "## M1");
            // Each item section is a heading followed by a value-name row, an alignment row and
            // one value row in the item's own value order.
            Assert.Equal(new[] { "| Gloss20 | Haze |", "| ---: | ---: |", "| 12.5 GU | 3 |" }, lines.Skip(m1 + 1).Take(3));
            Assert.Contains("## Mean Value", lines);
        }

        [Fact]
        public void UnknownFormat_GetsBlankConfigurationAndThrowsWithoutWriting()
        {
            var exporter = new TextExporter();
            // Format names match case-sensitively: 'CSV' is unknown although 'csv' works.
            var data = Data("CSV", "out.csv");

            Assert.IsType<BlankExportConfiguration>(exporter.CreateExportConfiguration(data));
            // Export throws before writing anything, so the helper never reaches its file read.
            var error = Assert.Throws<NotImplementedException>(() => Export(exporter, data));
            Assert.Contains("'CSV'", error.Message);
            Assert.Empty(Directory.GetFiles(_dir));
        }
    }
}
