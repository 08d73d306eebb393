/*
 * Base window whose constructor merges MahApps.Metro and icon resources, takes its glow brush from
 * the accent color, creates the application commands and builds edge flyouts. A subclass then
 * calls InitializeWindow with its model, which registers commands by name and hooks lifetime
 * events. On initialization the saved size and position are restored, clamped to a screen, and
 * maximizing waits for the first activation. On closing the user is asked to confirm unless a
 * restart already confirmed it, and the bounds are then written to user settings. Keyboard
 * shortcuts are bound per identifier so they can be removed, and a command copies a screenshot of
 * the window's area to the clipboard.
 */
using SylaRa.Core.Commands;
using SylaRa.Core.Configuration;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Extensions;
using SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Commands;
using SylaRa.WpfCore.Dialogs;
using SylaRa.WpfCore.Resources.Localization;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;

namespace SylaRa.WpfCore.Base
{
    public class BaseWindow : MetroWindow, IKeyboardShortcutSovereign
    {
        #region Members

        /// <summary>
        /// Identifier to binding, so UnregisterShortcut can find and remove the binding that
        /// RegisterShortcut added to CommandBindings.
        /// </summary>
        private readonly Dictionary<string, CommandBinding> _commandBindingMapping = new Dictionary<string, CommandBinding>();
        /// <summary>
        /// Set by ApplySettings when the saved state calls for maximizing; WindowActivated applies
        /// it once and clears it.
        /// </summary>
        private bool _maximizeOnActivation;
        /// <summary>
        /// Null until InitializeWindow runs; the settings and command handlers read it, so they
        /// rely on that call having been made.
        /// </summary>
        private IBaseModel _model;
        /// <summary>
        /// Once true, WindowClosing skips its confirmation dialog; a confirmed restart sets it so
        /// the shutdown does not ask a second time.
        /// </summary>
        private bool _exitConfirmed;

        #endregion

        #region Constructor

        protected BaseWindow()
        {
            Closing += WindowClosing;

            Title = "{0} {1}".FormatInvariant(AsmData.Title, AsmData.TrimmedVersion);

            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Colors.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Fonts.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Controls.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Controls.AnimatedSingleRowTabControl.xaml") });

            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/WpfCore;component/Resources/Icons.xaml") });

            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Accents/Blue.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Accents/BaseLight.xaml") });
            // Must follow the accent dictionary merge above: FindResource throws when
            // AccentColorBrush cannot be found, and the as-cast leaves GlowBrush null if the
            // resource is not a SolidColorBrush.
            GlowBrush = FindResource("AccentColorBrush") as System.Windows.Media.SolidColorBrush;

            ShowAboutCommand = new DelegateCommand(ExecuteShowAboutCommand);
            ShowSupportCommand = new DelegateCommand(ExecuteShowSupportCommand);
            RestartApplicationCommand = new DelegateCommand(ExecuteRestartApplicationCommand);
            ApplicationScreenshotCommand = new DelegateCommand(ExecuteApplicationScreenshotCommand);
            GetLicenseCommand = new DelegateCommand(ExecuteGetLicenseCommand);

            FlyOutController = new FlyOutController(this);
        }

        #endregion

        #region Properties
        
        internal FlyOutController FlyOutController { get; private set; }
        public DelegateCommand ShowAboutCommand { get; private set; }
        public DelegateCommand ShowSupportCommand { get; private set; }
        public DelegateCommand RestartApplicationCommand { get; private set; }
        public ICommand ApplicationScreenshotCommand { get; private set; }
        public ICommand GetLicenseCommand { get; private set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Wraps the shortcut in a RoutedCommand carrying the key gesture; the binding ignores the
        /// routed parameter and always runs the target command with commandInfo.DefaultContext.
        /// Identifiers must be unique, as the mapping's Add throws ArgumentException on a repeat.
        /// </summary>
        public void RegisterShortcut(CommandInfo commandInfo)
        {
            var command = new ShortcutCommand(commandInfo.Identifier);
            command.InputGestures.Add(new KeyGesture(commandInfo.Key, commandInfo.KeyModifier));

            var binding = new CommandBinding(command, (sender, args) =>
            {
                commandInfo.Command.Execute(commandInfo.DefaultContext);
            }
            );

            CommandBindings.Add(binding);
            _commandBindingMapping.Add(commandInfo.Identifier, binding);
        }

        /// <summary>
        /// An identifier that was never registered, or was already removed, is ignored.
        /// </summary>
        public void UnregisterShortcut(string identifier)
        {
            var binding = _commandBindingMapping.ContainsKey(identifier) ? _commandBindingMapping[identifier] : null;
            if (binding == null)
                return;
            
            CommandBindings.Remove(binding);
            _commandBindingMapping.Remove(identifier);
        }

        /// <summary>
        /// Handlers subscribed here only see events raised after this call, so it has to come
        /// before the window's initialization for the saved bounds to be applied and the exit
        /// command to be registered.
        /// </summary>
        protected void InitializeWindow(IBaseModel model)
        {
            _model = model;
            Closed += WindowsClosed;
            Initialized += WindowInitialized;
            Activated += WindowActivated;

            // Registers the commands under the names that other code, such as the keyboard
            // bindings in PageWindow, looks them up by.
            _model.Core.Commands.RegisterCommand("Application.Restart", RestartApplicationCommand);
            _model.Core.Commands.RegisterCommand("Application.Screenshot", ApplicationScreenshotCommand);
            _model.Core.Commands.RegisterCommand("License.Get", GetLicenseCommand);
        }

        protected virtual void ExecuteShowAboutCommand(object context)
        {
            var dialog = new AboutDialog();
            dialog.ShowDialog();
        }

        /// <summary>
        /// Throws NotSupportedException unless a subclass overrides it.
        /// </summary>
        protected virtual void ExecuteShowSupportCommand(object context)
        {
            throw CoreAssert.CreateException<NotSupportedException>();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Picks the screen whose bounds clamp the restored window. Without a saved position the
        /// primary screen is used; if a screen contains the saved top-left corner, that one wins;
        /// otherwise, given a saved size, the screen whose center lies nearest the window's center
        /// is chosen.
        /// </summary>
        private static System.Drawing.Rectangle GetScreenBounds(double left, double top, double width, double height)
        {
            if (double.IsNaN(left) || double.IsNaN(top))
            {
                return System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            }

            var potentialScreen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(currentScreen => currentScreen.Bounds.Contains(left.ToInt(), top.ToInt()));
            if (potentialScreen != null)
            {
                return potentialScreen.Bounds;
            }

            if (double.IsNaN(width) || double.IsNaN(height))
            {
                return System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            }

            // Example: screens 0 to 1920 and 1920 to 3840 wide, 1080 high, and a saved window at
            // left -3000, top 100, 800 by 600. Its center is (-2600, 400); the first screen's
            // center (960, 540) is about 3563 away, the second's (2880, 540) about 5482, so the
            // first screen is returned.
            var centerWidthPos = left + width / 2;
            var centerHeightPos = top + height / 2;
            System.Windows.Forms.Screen closestScreen = null;
            var closestScreenDist = double.MaxValue;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                var currpos_width = screen.Bounds.Left + screen.Bounds.Width / 2;
                var currpos_height = screen.Bounds.Top + screen.Bounds.Height / 2;
                var currdist = Math.Sqrt(Math.Pow(currpos_width - centerWidthPos, 2) + Math.Pow(currpos_height - centerHeightPos, 2));
                // Ties keep the earlier screen, because only a strictly smaller distance replaces
                // it.
                if (currdist >= closestScreenDist)
                {
                    continue;
                }

                closestScreenDist = currdist;
                closestScreen = screen;
            }
            if (closestScreen == null)
            {
                return System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            }

            return closestScreen.Bounds;
        }

        private void WindowActivated(object sender, EventArgs e)
        {
            // The maximize is deferred to activation and done once, so later activations leave
            // alone a window the user has restored.
            if (_maximizeOnActivation)
            {
                WindowState = WindowState.Maximized;
                _maximizeOnActivation = false;
            }
        }

        private void ExecuteRestartApplicationCommand(object context)
        {
            // A context of "false" in any letter case skips the question; null or any other value
            // asks first, with No as the default button.
            var contextStr = context == null ? "" : context.ToString().ToUpperInvariant();
            var checkConfirmation = contextStr != "FALSE";

            if (checkConfirmation)
            {
                if (MessageBox.Show(LangIndex.Instance["R0010ReallyRestart"].FormatInvariant(AsmData.Title),
                                    AsmData.Title,
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question,
                                    MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Marked confirmed before shutting down, so WindowClosing does not ask again but still
            // saves the settings.
            _exitConfirmed = true;
            // Starts a new instance through the Windows Forms API, then ends this WPF application.
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }


        private void ExecuteApplicationScreenshotCommand(object context)
        {
            // Captures the screen area under the window's outer bounds, not a render of the
            // window, so anything on top appears in the image. The bounds come in screen pixels,
            // as the window stands now, maximized or not.
            NativeRect bounds;
            GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, out bounds);
            using (var captureData = TakeScreenshot(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top))
            {
                Clipboard.SetImage(CreateBitmapSourceFromBitmap(captureData));
            }
        }

        /// <summary>
        /// Sequential layout of four ints matches the Win32 RECT that GetWindowRect fills, in
        /// screen pixels.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left, Top, Right, Bottom;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out NativeRect rect);

        /// <summary>
        /// Bitmap.GetHbitmap hands a new GDI handle to the caller, which must free it with this
        /// call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private void ExecuteGetLicenseCommand(object context)
        {
            System.Diagnostics.Process.Start("https://licensing.vendor.example/");
        }

        public static BitmapSource CreateBitmapSourceFromBitmap(System.Drawing.Bitmap bitmap)
        {
            // A null bitmap gives null rather than throwing.
            if (bitmap == null)
            {
                return null;
            }

            // Empty rectangle and default options convert the whole bitmap unchanged. The GDI
            // bitmap made for the conversion is deleted afterwards.
            var hBitmap = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Copies the given screen rectangle into a new bitmap at its origin; the caller owns the
        /// bitmap and must dispose it, as ExecuteApplicationScreenshotCommand does.
        /// </summary>
        private System.Drawing.Bitmap TakeScreenshot(int left, int top, int width, int height)
        {
            var bitmap = new System.Drawing.Bitmap(width, height);
            using (var screengrab = System.Drawing.Graphics.FromImage(bitmap))
            {
                screengrab.CopyFromScreen(left, top, 0, 0, new System.Drawing.Size(width, height), System.Drawing.CopyPixelOperation.SourceCopy);
            }
            return bitmap;
        }

        private void WindowInitialized(object sender, EventArgs e)
        {
            // Set settings
            ApplySettings();
            Title = "{0} {1}".FormatInvariant(AsmData.Title, AsmData.TrimmedVersion);

            // Always executable; closing the window goes through WindowClosing and its
            // confirmation.
            var exitCommand = new DelegateCommand(ExecuteExitAppCommand, o => true);
            _model.Core.Commands.RegisterCommand("Core.App.Exit", exitCommand);
        }

        private void ExecuteExitAppCommand(object context)
        {
            Close();
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_exitConfirmed)
            {
                // The default button is Yes; only an explicit No cancels the close, and any other
                // result lets it proceed.
                var result = MessageDialog.Show(LangWpfCore.R0011ReallyExit.FormatInvariant(AsmData.Title), 
                    AsmData.Title,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.Yes );
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            _exitConfirmed = true;
            // Settings are written once a close is confirmed or was already confirmed, including
            // during a restart.
            SaveSettings();
        }

        private void WindowsClosed(object sender, EventArgs eventArgs)
        {
            
        }

        // Saves window settings
        private void SaveSettings()
        {
            // The state is read first because the next line changes it; the window is set to
            // Normal before Left, Top and the size are read and written.
            var state = WindowState;
            WindowState = WindowState.Normal;

            // The state is stored as its enum integer, which ApplySettings compares with 2, the
            // value of WindowState.Maximized.
            _model.Core.Settings.SetInteger("WindowState", (int)state, SettingsScope.User);
            _model.Core.Settings.SetDouble("WindowLeft", Left, SettingsScope.User);
            _model.Core.Settings.SetDouble("WindowTop", Top, SettingsScope.User);
            _model.Core.Settings.SetDouble("WindowWidth", ActualWidth, SettingsScope.User);
            _model.Core.Settings.SetDouble("WindowHeight", ActualHeight, SettingsScope.User);
        }

        // Apply window settings
        private void ApplySettings()
        {
            var settings = _model.Core.Settings;
            var x = settings.GetDouble("WindowLeft", SettingsScope.User);
            var y = settings.GetDouble("WindowTop", SettingsScope.User);
            var width = settings.GetDouble("WindowWidth", SettingsScope.User);
            var height = settings.GetDouble("WindowHeight", SettingsScope.User);
            var windowState = settings.GetInteger("WindowState", SettingsScope.User);

            var screenBounds = GetScreenBounds(x, y, width, height);

            // A NaN value leaves that dimension or coordinate as the window has it. Sizes are
            // raised to at least the current size and cut to the screen: a saved width of 2500
            // with a current 800 on a 1920-wide screen becomes 1920.
            if (!double.IsNaN(width))
            {
                width = Math.Max(width, Width);
                width = Math.Min(width, screenBounds.Width);
                Width = width;
            }

            if (!double.IsNaN(height))
            {
                height = Math.Max(height, Height);
                height = Math.Min(height, screenBounds.Height);
                Height = height;
            }

            // Position is clamped after the size is set, because the upper bound uses the new
            // Width: on a screen at left 0, 1920 wide, with Width 800, a saved left of 1500
            // becomes 1120 and a saved left of -50 becomes 0.
            if (!double.IsNaN(x))
            {
                x = Math.Min(x, screenBounds.Left + (screenBounds.Width - Width));
                x = Math.Max(x, screenBounds.Left);
                Left = x;
            }

            if (!double.IsNaN(y))
            {
                y = Math.Min(y, screenBounds.Top + (screenBounds.Height - Height));
                y = Math.Max(y, screenBounds.Top);
                Top = y;
            }

            // A stored 2 (Maximized) or Int32.MinValue requests maximizing; WindowActivated
            // carries it out.
            _maximizeOnActivation = windowState == Int32.MinValue || windowState == 2;
        }

        #endregion
    }
}
