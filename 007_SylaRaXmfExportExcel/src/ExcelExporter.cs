/*
 * Writes measurement and statistics items into an Excel workbook and saves it to the file named by
 * the export data. Export builds the package in memory. CreateSheet adds the summary sheet first.
 * WriteData then fills that sheet as a grid, with one row per value name and one column per item.
 * For each item, WriteData also calls AddCharts, which appends a worksheet with that item's values
 * and, when it has series, their points and a line chart over them. GetExcelColumnName turns
 * column numbers into the letters used in the chart's range addresses.
 */
using System;

using System.Collections.Generic;

using System.Globalization;

using System.IO;

using System.Linq;

using SylaRa.Xmf.Entities;

using SylaRa.Xmf.Entities.Export;

using OfficeOpenXml;

using OfficeOpenXml.Drawing.Chart;

using OfficeOpenXml.Style;



namespace SylaRa.Xmf.Export.Excel

{

    public class ExcelExporter : IResultExportModule

    {

        public void Export(IExportData data, IExportConfiguration configuration, IExportBranding branding)

        {

            // The package exists only in memory until GetAsByteArray serializes it, so the bytes
            // must be taken inside the using block, before disposal.
            using (var document = new ExcelPackage())

            {

                /*

                 * Primary sheet

                 */

                var sheet = CreateSheet(document, "Measurements", branding);

                // CreateSheet must run before WriteData. It fetches worksheet 1, which is the
                // summary sheet only while the package has no other sheets, and WriteData adds one
                // more sheet per item.
                WriteData(document, sheet, data, configuration, branding);



                // Convert package to array

                var buffer = document.GetAsByteArray();

                // File.WriteAllBytes overwrites an existing file at this path, and I/O errors
                // propagate to the caller.
                File.WriteAllBytes(data.FileName, buffer);

            }

        }



        /// <summary>
        /// Row 1 holds the title and row 2 stays empty. Row 3 holds the item names from column 2
        /// on. From row 4, column 1 holds the value names, with each item's values in its own
        /// column.
        /// </summary>
        private void WriteData(ExcelPackage document, ExcelWorksheet sheet, IExportData data, IExportConfiguration configuration, IExportBranding branding)

        {

            // Get list of all measurements

            var allItems = data.MeasurementItems.ToList();

            // Statistics items follow the measurement items, so they get the columns to the right
            // and their chart sheets come later in the workbook.
            allItems.AddRange(data.StatisticsItems);



            // Get values

            var valueNames = MeasurementHelper.GetSortedValueNames(allItems, "Name", "Serviced", "Calibrated", "Device", "##01").ToList();

            // The i-th name goes to row i + 4, so the first name lands in row 4. Names passed as
            // excludes to GetSortedValueNames get no row, so their values are dropped below.
            for (var i = 0; i < valueNames.Count; i++)

            {

                sheet.Cells[(3 + i) + 1, 1].Value = valueNames[i];

                sheet.Cells[(3 + i) + 1, 1].Style.Font.Bold = true;

                sheet.Cells[(3 + i) + 1, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

            }

            // Autofit runs after all labels are written, so the width covers the longest one.
            sheet.Column(1).AutoFit();



            // Fill with values

            var cellIndex = 2;

            // cellIndex is the column of the current item. It starts at 2 because column 1 holds
            // the labels.
            foreach (var item in allItems)

            {

                sheet.Cells[3, cellIndex].Value = item.Name;

                sheet.Cells[3, cellIndex].Style.Font.Bold = true;

                sheet.Cells[3, cellIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;



                foreach (var value in item.Values)

                {

                    // Maps the value to the row of its label. IndexOf 0 gives rowIndex 1 and row
                    // 4, matching the label loop. A name missing from valueNames, such as an
                    // excluded one, gives -1 + 1 = 0 and is skipped.
                    var rowIndex = valueNames.IndexOf(value.Name) + 1;

                    if (rowIndex > 0)

                    {

                        sheet.Cells[(3 + rowIndex), cellIndex].Value = value.Value;

                        sheet.Cells[(3 + rowIndex), cellIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                    }

                }



                // Adds a separate worksheet named after this item. EPPlus rejects a worksheet name
                // already in the workbook, so item names must be distinct.
                AddCharts(document, item);

                sheet.Column(cellIndex).AutoFit();

                cellIndex++;

            }



            // Overview

            sheet.Cells[1, 1].Value = branding.ProductName + " Measurements";

            // The title is written after the grid is filled and sits in row 1 above the item
            // header row.
            sheet.Cells[1, 1].Style.Font.Bold = true;

        }



        /// <summary>
        /// Builds the item's own sheet: the title in A1, value names in row 3 and values in row 4
        /// with one column per value, then from row 6 one block of columns per series, with a line
        /// chart over them.
        /// </summary>
        private void AddCharts(ExcelPackage document, IMeasurementItem measurementItem)

        {

            document.Workbook.Worksheets.Add(measurementItem.Name);

            // Worksheets uses 1-based indices here, so index Count is the sheet just added at the
            // end.
            var chartSheet = document.Workbook.Worksheets[document.Workbook.Worksheets.Count]; // uses 1-bases indices

            chartSheet.Name = measurementItem.Name;

            var startCellIndex = 3;



            var columnIndex = 1;



            // Enumerate values

            foreach (var value in measurementItem.Values)

            {

                // Fill with values

                chartSheet.Cells[startCellIndex, columnIndex].Value = value.Name;

                chartSheet.Cells[startCellIndex + 1, columnIndex].Value = value.Value;

                chartSheet.Cells[startCellIndex, columnIndex].Style.Font.Bold = true;

                chartSheet.Cells[startCellIndex, columnIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                chartSheet.Cells[startCellIndex + 1, columnIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                chartSheet.Column(columnIndex).AutoFit();

                columnIndex++;

            }



            // Moves the series area to row 6, leaving row 5 empty below the value table.
            startCellIndex += 3;

            chartSheet.Cells[1, 1].Value = measurementItem.Name;

            chartSheet.Cells[1, 1].Style.Font.Bold = true;



            // Items without series keep only the value table and get no chart.
            if (!measurementItem.Series.Any())

            {

                return;

            }



            /*

             * Add chart

             */

            var measurementSeriesChart = chartSheet.Drawings.AddChart(measurementItem.Name, eChartType.Line);

            // EPPlus SetPosition takes pixel offsets, top first, then left.
            measurementSeriesChart.SetPosition(100, 200);

            // Each series takes three columns: X, Y and an empty gap. Series 0 uses A and B, and
            // series 1 uses D and E.
            for (var seriesIndex = 0; seriesIndex < measurementItem.Series.Count; seriesIndex++)

            {

                // Base column for this set

                var columnBase = (seriesIndex * 3) + 1;



                // Get serie

                var measurementSeries = measurementItem.Series.ElementAt(seriesIndex);



                // Write title

                chartSheet.Cells[startCellIndex, columnBase].Value = measurementSeries.Title;

                chartSheet.Cells[startCellIndex, columnBase].Style.Font.Bold = true;



                // Write points

                const int startHeaderRowIndex = 2;



                // Row 6 holds the series title and row 7 the X and Y headers. Points start at row
                // 8, which is startCellIndex + startHeaderRowIndex.
                chartSheet.Cells[startCellIndex + 1, columnBase].Value = "X";

                chartSheet.Cells[startCellIndex + 1, columnBase].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                chartSheet.Cells[startCellIndex + 1, columnBase + 1].Value = "Y";

                chartSheet.Cells[startCellIndex + 1, columnBase + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;



                var valueIndex = startHeaderRowIndex;

                foreach (var point in measurementSeries.Points)

                {

                    chartSheet.Cells[startCellIndex + valueIndex, columnBase].Value = point.ValueX;

                    chartSheet.Cells[startCellIndex + valueIndex, columnBase + 1].Value = point.ValueY;

                    valueIndex++;

                }



                var firstSeriePointX = GetExcelColumnName(columnBase);

                var secondSeriePointY = GetExcelColumnName(columnBase + 1);



                // After the loop, valueIndex is one past the last point's offset. With three
                // points it ends at 5, so lastIndex is 6 + 5 - 1 = 10 and the first series spans
                // A8:A10 and B8:B10.
                var lastIndex = startCellIndex + valueIndex - 1;



                var serieX = string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2}{3}", firstSeriePointX, startCellIndex + startHeaderRowIndex, firstSeriePointX, lastIndex);

                var serieY = string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2}{3}", secondSeriePointY, startCellIndex + startHeaderRowIndex, secondSeriePointY, lastIndex);



                // The header address points at the series title cell, so the chart takes the
                // series name from that title.
                var header = string.Format(CultureInfo.InvariantCulture, "{0}{1}", firstSeriePointX, startCellIndex);



                // Series.Add takes the Y range first and the X range second.
                measurementSeriesChart.Series.Add(chartSheet.Cells[serieY], chartSheet.Cells[serieX]);

                // The series just added is the last one in the collection, so its header is set
                // through index Count - 1.
                measurementSeriesChart.Series[measurementSeriesChart.Series.Count - 1].HeaderAddress = chartSheet.Cells[header];

            }

        }



        public IExportConfiguration CreateExportConfiguration(IExportData data)

        {

            return new BlankExportConfiguration();

        }



        /// <summary>
        /// The author is built as company, product and version. Index 1 returns the new sheet only
        /// because it is the first sheet added to the package.
        /// </summary>
        private static ExcelWorksheet CreateSheet(ExcelPackage package, string sheetName, IExportBranding branding)

        {

            package.Workbook.Properties.Author = branding.CompanyName + " - " + branding.ProductName + " " + branding.ProductVersion;

            package.Workbook.Properties.Title = sheetName;

            package.Workbook.Worksheets.Add(sheetName);



            // Tab 1...

            var result = package.Workbook.Worksheets[1];

            result.Name = sheetName;

            return result;

        }



        /// <summary>
        /// Converts a 1-based column number into letters in bijective base 26. For 28, modulo is 1
        /// giving B, then the dividend becomes 1 giving A, so the result is AB. For 26 the result
        /// is Z alone. Zero or negative input returns an empty string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)

        {

            var dividend = columnNumber;

            var columnName = String.Empty;



            while (dividend > 0)

            {

                var modulo = (dividend - 1) % 26;

                columnName = Convert.ToChar(65 + modulo) + columnName;

                dividend = (int)((dividend - modulo) / 26);

            }



            return columnName;

        }

    }

}
