/*
 * Debug page view. Typing a password and pressing Return hashes the text with MD5 and compares it
 * with a stored hash; on a match, the global debug flag and advanced logging are switched on.
 * Clicking an entry in the loaded-pages list runs the core's SetPage command with that page's Id.
 * The control creates its DebugPageViewModel from the page manager model and passes Destroy calls
 * on to it.
 */
using System.Windows;
using System.Windows.Input;

using SylaRa.Core.Extensions;
using SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Helper;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.WpfCore.Controls.Pages {
	[PageOptions("Debug")]
	internal sealed partial class DebugPageControl : IPageControl {
		/// <summary>
		/// The comparison is case-sensitive, so this value has to match GetMd5Hash's output
		/// exactly, letter case included.
		/// </summary>
		private const string _password = "3DADCF736F9B75A5501BDF5367DB2767";

		public DebugPageControl(PageMangerModel model) {
			Model = model;
			// Model and ViewModel are assigned before InitializeComponent, so both exist while the
			// XAML part is built.
			ViewModel = new DebugPageViewModel(model);

			InitializeComponent();
		}

		private DebugPageControl() { }

		public DebugPageViewModel ViewModel { get; private set; }
		public PageMangerModel Model { get; set; }

		#region Events

		private void PasswordBoxLoaded(object sender, RoutedEventArgs e) {
			PasswordBox.Focus();
		}

		private void PasswordBoxKeyUp(object sender, KeyEventArgs e) {
			// Every key other than Return, and a Return on an empty box, is ignored, so hashing
			// runs only when an entry is submitted.
			if (e.Key != Key.Return || string.IsNullOrEmpty(PasswordBox.Password)) {
				return;
			}

			var hashedPassword = PasswordBox.Password.GetMd5Hash();

			// There is no else branch: a wrong password leaves both flags as they were, and
			// nothing here switches them off.
			if (hashedPassword.Equals(_password)) {
				GlobalProperties.Instance.IsDebug = true;
				Log.AdvancedLogging = true;
			}
		}

		private void SelectPageClick(object sender, MouseButtonEventArgs e) {
			if (LoadedPages.SelectedItem == null) {
				return;
			}

			// Items of any other type are ignored; the pair's Value carries the Id given to
			// SetPage.
			if (!(LoadedPages.SelectedItem is System.Collections.Generic.KeyValuePair<string, PageOptionsAttribute>)) {
				return;
			}

			var page = (System.Collections.Generic.KeyValuePair<string, PageOptionsAttribute>) LoadedPages.SelectedItem;

			Model.Core.Commands["Core.Models.PageModel.SetPage"].Execute(page.Value.Id);
		}

		#endregion

		public void Destroy(DestroyReason reason, string details) {
			ViewModel.Destroy(reason, details);
		}

		public bool CustomBackNavigation() {
			return true;
		}
	}
}
