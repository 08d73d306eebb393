using SylaRa.Core.Models;

namespace SylaRa.WpfCore.Pages
{
    /// <summary>
    /// A page shown by the <see cref="Base.PageWindow"/>: destroyed when another page replaces it,
    /// and asked before the window navigates back.
    /// </summary>
    public interface IPageControl
    {
        /// <summary>
        /// Releases what the page holds.
        /// </summary>
        void Destroy(DestroyReason reason, string details);

        /// <summary>
        /// Returns true to let the default back navigation go ahead.
        /// </summary>
        bool CustomBackNavigation();
    }
}
