/*
 * Renders all items as one self-contained HTML page. The page holds a table with one column per
 * item, measurement items before statistics items, and one row per value name, followed by the
 * plot image embedded inline. Row names come from MeasurementHelper.GetSortedValueNames, which
 * leaves out values named Name, Serviced, Calibrated, Device and ##01. Item names, value names,
 * display values and the branding title are all HTML-encoded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Export;
using Helper = SylaRa.Xmf.Export.Text.Helper;

namespace SylaRa.Xmf.Export.Text.Generators
{
    public class HtmlGenerator : ITextGenerator
    {
        public IEnumerable<KeyValuePair<string, string>> Generate(IExportData data, IExportConfiguration configuration, IExportBranding branding)
        {
            var stringBuilder = new StringBuilder();
            // The style block right-aligns cells and bolds the header row. It also uses header and
            // footer groups plus page-break rules, so a printed table repeats its header on each
            // page and keeps rows whole.
            stringBuilder.Append("<!DOCTYPE html>" +
                                 "<html><head><meta charset=\"utf-8\">" +
                                 "<title>Measurements - " + HttpUtility.HtmlEncode(branding.ProductName + " - " + branding.UserCompanyName) + "</title>" +
                                 "<style type=\"text/css\">" +
                                 "* {font-family:Arial,sans-serif}" +
                                 "table thead tr td {font-weight:bold}" +
                                 "table {border-collapse: collapse;}" +
                                 "table, td {border: 1px solid black;text-align:right;}" +
                                 "td {padding:2px;}" +
                                 "table { page-break-after:auto }" +
                                 "tr    { page-break-inside:avoid; page-break-after:auto }" +
                                 "td    { page-break-inside:avoid; page-break-after:auto }" +
                                 "thead { display:table-header-group }" +
                                 "tfoot { display:table-footer-group }" +
                                 "</style>" +
                                 "</head><body><div>");

            var itemsList = data.MeasurementItems.ToList();
            itemsList.AddRange(data.StatisticsItems);
            var valueNames = Helper.MeasurementHelper.GetSortedValueNames(itemsList, "Name", "Serviced", "Calibrated", "Device", "##01");

            stringBuilder.Append("<table><thead><tr><td></td>");
            foreach (var measurementItem in itemsList)
            {
                stringBuilder.Append("<td>" + HttpUtility.HtmlEncode(measurementItem.Name) + "</td>");
            }

            stringBuilder.Append("</tr></thead><tbody>");
            foreach (var valueName in valueNames)
            {
                stringBuilder.Append("<tr><td><strong>" + HttpUtility.HtmlEncode(valueName) + "</strong></td>");
                foreach (var measurementItem in itemsList)
                {
                    stringBuilder.Append("<td>");
                    // An item without a value of this name gets an empty cell; where an item has
                    // several, the first one is shown.
                    var value = measurementItem.Values.FirstOrDefault(val => val.Name == valueName);
                    if (value != null)
                    {
                        stringBuilder.Append(HttpUtility.HtmlEncode(value.DisplayValue));
                    }

                    stringBuilder.Append("</td>");
                }

                stringBuilder.Append("</tr>");
            }

            stringBuilder.Append("</tbody></table>");

            AppendGraph(data.PlotImageFileName, stringBuilder);
            stringBuilder.Append("</div></body></html>");

            // Returns a single entry keyed by the export file name.
            var dictionary = new Dictionary<string, string> { { data.FileName, stringBuilder.ToString() } };
            return dictionary;
        }

        /// <summary>
        /// Reads the whole image file into memory and embeds it as a base64 PNG data URI, so the
        /// page needs no separate image file. File.ReadAllBytes throws if the file cannot be read.
        /// </summary>
        private void AppendGraph(string plotImageFileName, StringBuilder builder)
        {
            var plotImageData = File.ReadAllBytes(plotImageFileName);
            var base64 = System.Convert.ToBase64String(plotImageData);

            builder.Append("<img src=\"data:image/png;base64," + base64 + "\" alt=\"graph.png\" />");
        }
    }
}
