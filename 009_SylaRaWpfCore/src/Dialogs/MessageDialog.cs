/*
 * Shows modal message boxes owned by the application's main window. The text overload calls
 * MessageBox.Show with that window as the owner. When no caption is given, it uses the window's
 * title as the caption. The ErrorCode overload builds the text and passes every other argument to
 * the text overload unchanged.
 */
using System.Windows;

using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;
using SylaRa.WpfCore.Resources.Localization;

namespace SylaRa.WpfCore.Dialogs
{
    public static class MessageDialog
    {
        public static MessageBoxResult Show(string messsage, string caption = null, MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.Asterisk, MessageBoxResult defaultResult = MessageBoxResult.Cancel,
            MessageBoxOptions options = MessageBoxOptions.None)
        {
            return MessageBox.Show(Application.Current.MainWindow, messsage,
                caption ?? Application.Current.MainWindow.Title, button, icon, defaultResult,
                options);
        }

        /// <summary>
        /// The text is the error's Text, then a line break, then the R0012SupportCode resource, a
        /// colon and the error's Code.
        /// </summary>
        public static MessageBoxResult Show(ErrorCode errorCode, string caption = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Asterisk, MessageBoxResult defaultResult = MessageBoxResult.Cancel, MessageBoxOptions options = MessageBoxOptions.None)
            => Show(StringExtensions.FormatInvariant("{1}{0}{2}: {3}", global::System.Environment.NewLine, errorCode.Text, LangWpfCore.R0012SupportCode, errorCode.Code), caption, button, icon, defaultResult, options);
    }
}
