using System;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.Xmf.Main.Pages
{
    /// <summary>
    /// Shows one of the HTML documents beside the program: the change log under its page id.
    /// </summary>
    [PageOptions("ChangeLog")]
    public partial class DocumentPageControl : IPageControl
    {
        public DocumentPageControl(PageMangerModel model)
            : this(model.Core.Paths.ChangeLogFileName)
        {
        }

        protected DocumentPageControl(string fileName)
        {
            InitializeComponent();
            Browser.Navigate(new Uri(fileName));
        }

        public void Destroy(DestroyReason reason, string details)
        {
            Browser.Dispose();
        }

        public bool CustomBackNavigation()
        {
            return true;
        }
    }

    /// <summary>
    /// The help page: the features document.
    /// </summary>
    [PageOptions("Help")]
    public class HelpPageControl : DocumentPageControl
    {
        public HelpPageControl(PageMangerModel model)
            : base(model.Core.Paths.FeaturesFileName)
        {
        }
    }
}
