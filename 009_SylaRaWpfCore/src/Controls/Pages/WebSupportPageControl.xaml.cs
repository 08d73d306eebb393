/*
 * Hosts a web browser page. It starts navigating to the support site once the browser control has
 * loaded, shows a load indicator while a navigation is under way, and hides it again when that
 * navigation completes.
 */
using System.Windows;
using System.Windows.Navigation;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.WpfCore.Controls.Pages
{
    /// <summary>
    /// Interaction logic for WebSupportPageControl.xaml
    /// </summary>
    [PageOptions("WebSupport")]
    internal partial class WebSupportPageControl : IPageControl
    {
        public WebSupportPageControl()
        {
            InitializeComponent();
        }

        public void Destroy(DestroyReason reason, string details)
        {
            // Destroy is the only place the browser is released, so the handlers below assume the
            // page has not yet been destroyed.
            Browser.Dispose();
        }

        public bool CustomBackNavigation()
        {
            return true;
        }

        private void BrowserControlLoaded(object sender, RoutedEventArgs e)
        {
            Browser.Navigate("https://support.example/");
        }

        private void BrowserLoadComplete(object sender, NavigationEventArgs e)
        {
            // This runs on every completed navigation, including later link clicks. The first one
            // reveals the browser and removes the startup animation.
            LoadingAnimation.Visibility = Visibility.Collapsed;
            Browser.Visibility = Visibility.Visible;
            LoadIndicator.Visibility = Visibility.Collapsed;
        }

        private void BrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // This is raised before every navigation, so the indicator reappears for each link
            // followed until BrowserLoadComplete hides it.
            LoadIndicator.Visibility = Visibility.Visible;
        }
    }
}
