namespace SylaRa.WpfCore.Dialogs {
	
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    internal partial class AboutDialog {
        /// <summary>
        /// Has no logic beyond loading its XAML.
        /// </summary>
        public AboutDialog() {
            InitializeComponent();
        }
    }
}
