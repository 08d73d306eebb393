namespace SylaRa.Core.Models
{
    using System.Windows.Input;

    /// <summary>
    /// Descripes a page that is visible on the main page
    /// </summary>
    public class PageDescription
    {
        #region properties

        /// <summary>
        /// Text shown for the entry on the main page.
        /// </summary>
        public string Title { get; set; }

        public string Image { get; set; }

        /// <summary>
        /// Page id passed to SetPage when TargetCommand is null.
        /// </summary>
        public string TargetPage { get; set; }

        public ICommand TargetCommand { get; set; }

        #endregion
    }
}
