/*
 * Code-behind for the import page, which is kept out of navigation history. It takes its view
 * model from the MainViewModel cache, releases it on Destroy, and toggles the checked state of the
 * selected list item by mouse or keyboard.
 */
using System.Windows.Input;
using SylaRa.Core.Models;
using SylaRa.Xmf.GuiLib.GuiCore;
using SylaRa.WpfCore.Pages;

namespace SylaRa.Xmf.GuiLib.Pages.Import
{
    /// <summary>
    /// Interaction logic for ImportPageControl.xaml
    /// </summary>
    [PageOptions("Import", HideFromHistory = true)]
    internal partial class ImportPageControl : IPageControl
    {
        private readonly MainViewModel _mainViewModel;

        public ImportPageControl(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            // Fetched before InitializeComponent so the property is already set while the XAML
            // loads.
            ViewModel = _mainViewModel.CreateModelInstance<ImportPageViewModel>();

            InitializeComponent();
        }

        public ImportPageViewModel ViewModel
        {
            get;
            private set;
        }

        public void Destroy(DestroyReason reason, string details)
        {
            // Removes the cached instance so a later import page gets a fresh view model.
            _mainViewModel.DestroyModel(ViewModel, reason, details);
            ViewModel = null;
        }

        public bool CustomBackNavigation()
        {
            return true;
        }

        private void ItemClicked(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel.SelectedItem == null)
            {
                return;
            }

            ViewModel.SelectedItem.IsChecked = !ViewModel.SelectedItem.IsChecked;
        }

        private void ItemsListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Space)
            {
                return;
            }

            // Return and Space reuse the click handler, which ignores its event arguments, so
            // passing null is allowed.
            ItemClicked(sender, null);
        }
    }
}
