/*
 * Shows one page at a time in a tab control and follows the page model's ActivePage. A change
 * looks up the page's type in PageMapping, builds an instance by reflection, adds it as a new
 * selected tab, and destroys and disposes the previous page. The current page decides back
 * navigation through the model's GoBackInjection hook. Navigation and diagnostic keys are bound to
 * named model commands, and About and support lead to a page and a web address.
 */
using SylaRa.Core.Extensions;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Helper;
using SylaRa.Core.Logging;

namespace SylaRa.WpfCore.Base
{
    public class PageWindow : BaseWindow
    {
        private bool _commandsInitialized;
        private PageMangerModel _pageModel;

        protected PageWindow()
        {
        }

        ~PageWindow()
        {
            if (_pageModel != null)
                _pageModel.PropertyChanged -= PageModelPropertyChanged;
        }

        /// <summary>
        /// Swapping models detaches the old one's handler and hook before attaching the new one, so
        /// a replaced model no longer drives this window; the value must not be null.
        /// </summary>
        public PageMangerModel PageMangerModel
        {
            get { return _pageModel; }
            set
            {
                if (_pageModel != null)
                {
                    _pageModel.PropertyChanged -= PageModelPropertyChanged;
                    _pageModel.GoBackInjection = null;
                }
                _pageModel = value;
                _pageModel.PropertyChanged += PageModelPropertyChanged;
                _pageModel.GoBackInjection = GoBackInjection;
            }
        }

        /// <summary>
        /// Set by a subclass; while it is null, SetPage with a control does nothing.
        /// </summary>
        protected TabControl PageControl { get; set; }

        public void SetPage(Type type)
        {
            // Types that are null or not FrameworkElement are logged and ignored.
            if (type == null|| !typeof(FrameworkElement).IsAssignableFrom(type))
            {
                var objStr = type != null ? type.ToString() : "Null Reference";
                Log.Error(ErrorCodes.Get("E5UZJKM"), objStr);
                return;
            }
             // Parent types must be FrameworkElement

            object instance = null;
            try
            {
                // When the page model has no separate ViewModel, the page model itself is offered
                // in its place.
                var viewModel = _pageModel.ViewModel ?? (IBaseModel)_pageModel;

                var found = false;
                // Takes the first single-parameter constructor that accepts the page model or,
                // failing that, the view model, checked per constructor in that order. With none,
                // the parameterless constructor is used, and a failure is logged and leaves the
                // current page.
                foreach (var constructor in type.GetConstructors())
                {
                    var parm = constructor.GetParameters();
                    if (parm.Length == 1)
                    {
                        if (parm[0].ParameterType.IsInstanceOfType(_pageModel))
                        {
                            instance = Activator.CreateInstance(type, _pageModel);
                            found = true;
                            break;
                        }
                        if (parm[0].ParameterType.IsInstanceOfType(viewModel))
                        {
                            instance = Activator.CreateInstance(type, viewModel);
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    instance = Activator.CreateInstance(type);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return;
            }
            SetPage(instance as FrameworkElement);
        }

        public void SetPage(FrameworkElement control)
        {
            if (PageControl == null || control == null)
                return;

            // The new tab is added and selected before the old one goes, keeping a page on screen;
            // with two tabs present, the one at index 0 is removed, so one page remains.
            var item = new TabItem { Content = control };
            PageControl.Items.Add(item);
            PageControl.SelectedItem = item;

            if (PageControl.Items.Count <= 1)
                return;

            // Remove the old control
            var oldItem = PageControl.Items[0] as TabItem;
            if (oldItem != null)
            {
                var page = oldItem.Content as IPageControl;
                // The departing page is told the reason and the name of the now active page before
                // it is disposed.
                if (page != null)
                    page.Destroy(DestroyReason.PageChange, _pageModel.ActivePage);

                var disposable = oldItem.Content as IDisposable;
                if (disposable != null)
                    disposable.Dispose();

                // Clearing Content detaches the old page from its tab before the tab is removed.
                oldItem.Content = null;
            }
            PageControl.Items.RemoveAt(0);
        }

        protected override void ExecuteShowAboutCommand(object context)
        {
            // About is shown as a page through the model's SetPage command rather than as a
            // dialog.
            PageMangerModel.Core.Commands["Core.Models.PageModel.SetPage"].Execute("About");
        }

        protected override void ExecuteShowSupportCommand(object context)
        {
            ProcessHelper.Start("https://support.vendor.example/");
        }

        /// <summary>
        /// Returns the current page's CustomBackNavigation answer, or true when no tab is selected
        /// or its content is not an IPageControl.
        /// </summary>
        private bool GoBackInjection()
        {
            var selectedTab = PageControl.SelectedItem as TabItem;
            if (selectedTab == null)
                return true;

            var currentPageModel = selectedTab.Content as IPageControl;
            if (currentPageModel == null)
                return true;

            var section = currentPageModel.CustomBackNavigation();
            return section;
        }

        /// <summary>
        /// Runs once. Commands are looked up by name, so this must come after they are registered,
        /// Application.Screenshot by InitializeWindow. Back, Escape and BrowserBack go back;
        /// Ctrl+Shift+Alt+D and L open the Debug and Logs pages; Ctrl+Shift+S takes a screenshot.
        /// </summary>
        protected void InitializeCommands()
        {
            if (_commandsInitialized)
                return;

            InputBindings.Add(new KeyBinding(PageMangerModel.Core.Commands["Core.Models.PageModel.GoBack"], Key.Back, ModifierKeys.None));
            InputBindings.Add(new KeyBinding(PageMangerModel.Core.Commands["Core.Models.PageModel.GoBack"], Key.Escape, ModifierKeys.None));
            InputBindings.Add(new KeyBinding(PageMangerModel.Core.Commands["Core.Models.PageModel.GoBack"], Key.BrowserBack, ModifierKeys.None));
            InputBindings.Add(new KeyBinding(PageMangerModel.Core.Commands["Core.Models.PageModel.SetPage"], Key.D, ModifierKeys.Shift | ModifierKeys.Alt | ModifierKeys.Control) { CommandParameter = "Debug" });
            InputBindings.Add(new KeyBinding(PageMangerModel.Core.Commands["Application.Screenshot"], Key.S, ModifierKeys.Shift | ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(PageMangerModel.Core.Commands["Core.Models.PageModel.SetPage"], Key.L, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift) { CommandParameter = "Logs" });
            
            _commandsInitialized = true;
        }

        private void PageModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ActivePage")
                return;

            ActivePageChanged();
        }

        private void ActivePageChanged()
        {
            if (_pageModel== null)
            {
                Log.Error(ErrorCodes.Get("E5UZJL7"));
                return;
            }

            var pageMap =
                _pageModel.PageMapping.FirstOrDefault(map => map.Key.Equals(_pageModel.ActivePage));

            // An entry with a null or empty key means no mapping matched ActivePage, which is
            // logged.
            if (string.IsNullOrEmpty(pageMap.Key))
            {
                Log.Error(ErrorCodes.Get("E5UZJLI"), _pageModel.ActivePage);
                return;
            }

            SetPage(pageMap.Value.ParentType);
        }
    }
}
