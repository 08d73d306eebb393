/*
 * A TextBox that selects all of its text when the user double-clicks it.
 */
using System.Windows.Controls;

namespace SylaRa.WpfCore.Controls.Basic
{
    internal class InlineEditTextBox : TextBox
    {
        public InlineEditTextBox()
        {
            MouseDoubleClick += TextBoxDoubleClick;
        }

        private void TextBoxDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SelectAll();
        }
    }
}
