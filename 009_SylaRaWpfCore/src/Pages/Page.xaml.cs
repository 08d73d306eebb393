/*
 * Holds the title, image and target page given for one page entry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SylaRa.WpfCore.Pages
{
    internal class PageDescription
    {
        public string Title { get; set; }
        public string Image { get; set; }
        public string TargetPage { get; set; }
    }
}
