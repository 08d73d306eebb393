/*
 * Page navigation for the application shell, with a back history, named commands and a startup
 * sequence. SetPage and the GoBack command are the only paths that change ActivePage. Both look up
 * each page's PageOptionsAttribute in the lazily built PageMapping to decide whether the page
 * enters the history and whether going back is allowed. The constructor registers SetPage, GoBack
 * and GoHome in Core.Commands, and PageButtonCommand routes main-page tiles to either their own
 * command or SetPage. StartInitialization loads the license and legal terms, then runs the
 * subclass's RunInitialization, and finally picks the start page through the GoHome logic before
 * raising InitializationFinished.
 */
namespace SylaRa.Core.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;

    using SylaRa.Core.ApplicationFrame;
    using SylaRa.Core.Commands;
    using SylaRa.Core.Exceptions;
    using SylaRa.Core.Helper;
    using SylaRa.Core.Licensing;
    using SylaRa.Core.Logging;
    using SylaRa.Core.Models.SpecificModels;

    /// <summary>
    /// Subclasses supply LoadLicense and RunInitialization, which run on a BackgroundWorker thread
    /// when initialization is asynchronous.
    /// </summary>
    public abstract class PageMangerModel : NotifyBaseModel
    {
        #region fields

        /// <summary>
        /// Name of the shown page; null until the first navigation, which is why SetPage does not
        /// push a null old page.
        /// </summary>
        private string _activePage;

        private bool _goBackPossible;

        private string _homeInfoText;

        /// <summary>
        /// Cache for PageMapping; null until first read, then kept for the object's lifetime.
        /// </summary>
        private Dictionary<string, PageOptionsAttribute> _pageMapping;

        /// <summary>
        /// Set when the current page was opened with addToHistory false or is marked
        /// HideFromHistory; the next SetPage then leaves that page out of LastPages.
        /// ExecuteGoBackCommand resets it.
        /// </summary>
        private bool _preventLastPageToHistory;

        private string _statusText;

        /// <summary>
        /// Starts as an empty collection, so bindings see null only if a caller assigns null
        /// through the setter.
        /// </summary>
        private ObservableCollection<PermanentStatusInfo> _permanentStatusTexts =
            new ObservableCollection<PermanentStatusInfo>();

        private string _helpText;

        #endregion

        #region constructors and destructors

        protected PageMangerModel(IBaseModel parent, ApplicationCore core)
            : base(parent)
        {
            // Core must be set before the registrations below, which go through Core.Commands.
            Core = core;
            LastPages = new ObservableCollection<string>();
            MainPageItems = new ObservableCollection<PageDescription>();

            var setPageCommand = new DelegateCommand(ExecuteSetPageCommand);
            // Can-execute depends only on LastPages, so the back command is disabled while the
            // history is empty; GoBackPossible is a separate, page-dependent flag.
            var goBackCommend = new DelegateCommand(ExecuteGoBackCommand, o => LastPages.Count > 0);
            var goHomeCommand = new DelegateCommand(ExecuteGoHomeCommand);

            // Not registered in Core.Commands; it is reached only through this property.
            PageButtonCommand = new DelegateCommand(ExecutePageButtonCommand);

            Core.Commands.RegisterCommand("Core.Models.PageModel.SetPage", setPageCommand);
            Core.Commands.RegisterCommand("Core.Models.PageModel.GoBack", goBackCommend);
            // GoHome is also bound to Ctrl+H.
            Core.Commands.RegisterCommand(
                "Core.Models.PageModel.GoHome",
                goHomeCommand,
                Key.H,
                ModifierKeys.Control);
        }
        #endregion

        #region properties

        /// <summary>
        /// Tiles for the main page; PageButtonCommand expects one of these as its parameter.
        /// </summary>
        public ObservableCollection<PageDescription> MainPageItems { get; private set; }

        /// <summary>
        /// Currently not used
        /// </summary>
        public PageDescription BigPage { get; set; }

        /// <summary>
        /// Not used anywhere
        /// </summary>
        public IBaseModel ViewModel { get; set; }

        /// <summary>
        /// If a function is set, it is called before the page change. It a bool if it is ok to pass.
        /// If false is returned, the current view will not be opened.
        /// </summary>
        public Func<bool> GoBackInjection { get; set; }

        /// <summary>
        /// Built on first access by scanning for types with PageOptionsAttribute and keyed by each
        /// attribute's Id. When two types use the same Id, the first one found is kept and the
        /// other is logged. If the scan returns null, the empty map is cached and no later scan
        /// happens.
        /// </summary>
        public Dictionary<string, PageOptionsAttribute> PageMapping
        {
            get
            {
                if (_pageMapping != null)
                {
                    return _pageMapping;
                }

                _pageMapping = new Dictionary<string, PageOptionsAttribute>();
                var pageTypes = TypeHelper.GetTypesWith<PageOptionsAttribute>(false);
                if (pageTypes == null)
                {
                    return _pageMapping;
                }

                foreach (Type type in pageTypes)
                {
                    // An error while reading one type's attribute is logged and skips only that
                    // type.
                    try
                    {
                        var pageOption = (PageOptionsAttribute)Attribute.GetCustomAttribute(type, typeof(PageOptionsAttribute));
                        if (_pageMapping.ContainsKey(pageOption.Id))
                        {
                            Log.Error(ErrorCodes.Get("E60S669"), pageOption.Id);
                            continue;
                        }

                        // The declaring type is written onto the attribute instance itself, so
                        // readers of the map can tell which type defines the page.
                        pageOption.ParentType = type;
                        _pageMapping.Add(pageOption.Id, pageOption);
                    }
                    catch (ArgumentException ex)
                    {
                        Log.Exception(ex);
                    }
                    catch (NotSupportedException ex)
                    {
                        Log.Exception(ex);
                    }
                    catch (AmbiguousMatchException ex)
                    {
                        Log.Exception(ex);
                    }
                    catch (TypeLoadException ex)
                    {
                        Log.Exception(ex);
                    }
                }

                // Rebuilds the map with entries inserted in key order, e.g. Ids Settings, About,
                // Home are added as About, Home, Settings.
                _pageMapping = _pageMapping.OrderBy(item => item.Key).ToDictionary(item => item.Key, item => item.Value);
                return _pageMapping;
            }
        }

        public string ActivePage
        {
            get
            {
                return _activePage;
            }
            // Only SetPage and ExecuteGoBackCommand set this. Assigning the current name raises
            // nothing; otherwise PropertyChanged comes first, then ActivePageChanged with the new
            // name.
            private set
            {
                if (_activePage == value)
                {
                    return;
                }

                _activePage = value;
                OnPropertyChanged("ActivePage");
                OnActivePageChanged(_activePage);
            }
        }

        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                _statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public ObservableCollection<PermanentStatusInfo> PermanentStatusTexts
        {
            get
            {
                return _permanentStatusTexts;
            }
            set
            {
                _permanentStatusTexts = value;
                OnPropertyChanged("PermanentStatusTexts");
            }
        }

        public string HomeInfoText
        {
            get
            {
                return _homeInfoText;
            }
            set
            {
                _homeInfoText = value;
                OnPropertyChanged("HomeInfoText");
            }
        }

        /// <summary>
        /// Back stack of page names, most recent last; LastPage reads its top, or null when it is
        /// empty.
        /// </summary>
        public ObservableCollection<string> LastPages { get; private set; }

        /// <summary>
        /// Navigation sets this from the target page's GoBackPossible option and whether any
        /// history remains; it does not change the GoBack command's can-execute.
        /// </summary>
        public bool GoBackPossible
        {
            get
            {
                return _goBackPossible;
            }
            set
            {
                if (value == _goBackPossible)
                {
                    return;
                }

                _goBackPossible = value;
                OnPropertyChanged("GoBackPossible");
            }
        }

        public string HelpText
        {
            get
            {
                return _helpText;
            }
            set
            {
                if (value == _helpText)
                {
                    return;
                }

                _helpText = value;
                OnPropertyChanged("HelpText");
            }
        }

        public ICommand PageButtonCommand { get; private set; }

        public string LastPage
        {
            get
            {
                return !LastPages.Any() ? null : LastPages.Last();
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Picks the start page by priority: About until legal terms are accepted, InvalidLicense
        /// while the license state is not Valid, ChangeLog after an update, otherwise Home. A true
        /// parameter forces it: history is cleared, and About or InvalidLicense is then kept out of
        /// history when left. ChangeLog and Home are always recorded when left.
        /// </summary>
        private void ExecuteGoHomeCommand(object context)
        {
            // Any parameter other than a boxed true, including the null passed by
            // InitializationWorkerCompleted, means no force.
            bool forceHome = context is bool && (bool)context;

            if (!Core.LegalTermsModel.IsLegalAccepted)
            {
                SetPage("About", !forceHome, forceHome);
                return;
            }

            if (Core.License.LicenseState != LicenseState.Valid)
            {
                SetPage("InvalidLicense", !forceHome, forceHome);
                return;
            }

            if (Core.WasUpdated)
            {
                SetPage("ChangeLog", true, forceHome);
                return;
            }

            SetPage("Home", true, forceHome);
        }

        protected abstract void RunInitialization();

        public event EventHandler InitializationFinished;

        public event EventHandler<string> ActivePageChanged;
        /// <summary>
        /// Raised from the ActivePage setter after PropertyChanged, with the new page name.
        /// </summary>
        private void OnActivePageChanged(string activePage)
        {
            if (ActivePageChanged == null)
            {
                return;
            }

            ActivePageChanged(this, activePage);
        }

        /// <summary>
        /// Moves to pageName and updates the back history. The name may carry options after commas:
        /// "Settings,false,true" gives page Settings, addToHistory false and clearHistory true;
        /// only the exact lower-case text true counts as true, and missing parts keep the argument
        /// values. Asking for the page already shown returns at once, without clearing history.
        /// </summary>
        public void SetPage(string pageName, bool addToHistory = true, bool clearHistory = false)
        {

            if (pageName.Contains(","))
            {
                var parts = pageName.Split(',');
                pageName = parts[0];
                addToHistory = parts.Length >= 2 ? parts[1] == "true" : addToHistory;
                clearHistory = parts.Length >= 3 ? parts[2] == "true" : clearHistory;
            }

            string oldPage = ActivePage;
            if (oldPage == pageName)
            {
                return;
            }

            // The top entry and its index are read before the push below, so the removal later
            // targets the entry that was on top when the method started, not the page just pushed.
            var lastPageFromHistory = LastPages.LastOrDefault();
            var lastPageIndex = LastPages.Count - 1;
            PageOptionsAttribute options = GetOptionsForPage(pageName);

            if (clearHistory)
            {
                LastPages.Clear();
            }
            else
            {
                // The page being left is pushed unless it was opened as hidden from history, there
                // is none, or it already sits on top, which keeps one name from being stacked
                // twice in a row.
                if (!_preventLastPageToHistory && oldPage != null && lastPageFromHistory != oldPage)
                {
                    LastPages.Add(oldPage);
                }
            }

            // Moving to the page that is on top of the history removes that entry, not an earlier
            // one of the same name, so going forward and back does not grow the list.
            if (lastPageFromHistory == pageName && !clearHistory)
            {
                // Example: history [A] while on page B; SetPage("A") first pushes B giving [A, B],
                // then removes index 0, leaving [B].
                LastPages.RemoveAt(lastPageIndex);
            }

            // Remembered for the next navigation, when this page is left. A page missing from
            // PageMapping gets defaults, so it is recorded.
            _preventLastPageToHistory = !addToHistory || options.HideFromHistory;
            // Evaluated after the history edits, so clearing the history always turns going back
            // off.
            GoBackPossible = options.GoBackPossible && LastPages.Count > 0;

            ActivePage = pageName;
        }

        /// <summary>
        /// A page without a PageOptionsAttribute gets a fresh default instance: going back allowed,
        /// not hidden from history, and no ParentType.
        /// </summary>
        private PageOptionsAttribute GetOptionsForPage(string pageName)
        {
            var options = PageMapping.ContainsKey(pageName) ? PageMapping[pageName] : new PageOptionsAttribute(pageName);
            return options;
        }

        /// <summary>
        /// Command entry for SetPage; a null or non-string parameter is logged and ignored, and
        /// comma options in the string are parsed by SetPage.
        /// </summary>
        private void ExecuteSetPageCommand(object pageName)
        {
            var name = pageName as string;
            if (name == null)
            {
                Log.Error(ErrorCodes.Get("E5V1TFX"));
                return;
            }

            SetPage(name);
        }

        /// <summary>
        /// Returns to the top history entry without pushing the current page, so there is no
        /// forward history. GoBackInjection runs first and may veto; an empty history ends the
        /// method silently.
        /// </summary>
        private void ExecuteGoBackCommand(object context)
        {
            if (GoBackInjection != null)
            {
                bool allowed = GoBackInjection();
                if (!allowed)
                {
                    return;
                }
            }

            var lastPage = LastPages.LastOrDefault();
            if (lastPage == null)
            {
                return;
            }

            LastPages.RemoveAt(LastPages.Count - 1);
            // The restored page came from history, so it is recorded again when left, whatever
            // options it was first opened with.
            _preventLastPageToHistory = false;

            PageOptionsAttribute options = GetOptionsForPage(lastPage);

            GoBackPossible = options.GoBackPossible && LastPages.Count > 0;
            ActivePage = lastPage;
        }

        /// <summary>
        /// Empties the history and turns going back off; ActivePage and the hide-from-history flag
        /// are left as they are.
        /// </summary>
        public void ClearHistory()
        {
            LastPages.Clear();
            GoBackPossible = false;
        }

        protected abstract void LoadLicense();

        /// <summary>
        /// With asynchronously true, the work runs on a BackgroundWorker and the completion handler
        /// runs when it ends, also after an exception, which BackgroundWorker reports in the
        /// completion arguments. Otherwise both run inline on the caller's thread, an exception
        /// skips the completion, and InitializationFinished receives null event arguments.
        /// </summary>
        public void StartInitialization(bool asynchronously)
        {
            if (asynchronously)
            {
                var worker = new BackgroundWorker();
                worker.DoWork += InitializationWorkerDoWork;
                worker.RunWorkerCompleted += InitializationWorkerCompleted;
                worker.RunWorkerAsync();
            }
            else
            {
                // Passing this as sender means the completion handler finds no BackgroundWorker to
                // dispose.
                InitializationWorkerDoWork(this, null);
                InitializationWorkerCompleted(this, null);
            }
        }

        private void InitializationWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker != null)
            {
                worker.Dispose();
            }

            // Runs only after the license and legal data are loaded, because the GoHome checks
            // read them; null means a non-forced home.
            ExecuteGoHomeCommand(null);

            if (InitializationFinished != null)
            {
                InitializationFinished(this, e);
            }
        }

        /// <summary>
        /// The base steps run before the subclass's RunInitialization, so the subclass can rely on
        /// the license and legal terms being loaded.
        /// </summary>
        private void InitializationWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            RunInitializationLocal();
            RunInitialization();
        }

        private void RunInitializationLocal()
        {
            // Progress texts between steps, set from whichever thread runs initialization.
            StatusText = "Checking license...";
            LoadLicense();

            StatusText = "Checking legal information...";
            LegalTermsModel legal = Core.LegalTermsModel;
            legal.LoadResourceInformation();
            // The clear empties only the collected texts; ResourceInformationHash, which
            // IsLegalAccepted compares with, was computed by the load and stays.
            legal.ClearResourceInformation();
        }

        /// <summary>
        /// A tile's own TargetCommand wins and runs with a null parameter; otherwise the registered
        /// SetPage command runs with TargetPage, so comma options work there too. A parameter that
        /// is not a PageDescription is ignored.
        /// </summary>
        private void ExecutePageButtonCommand(object context)
        {
            var target = context as PageDescription;
            if (target == null)
            {
                return;
            }

            if (target.TargetCommand != null)
            {
                target.TargetCommand.Execute(null);
            }
            else
            {
                Core.Commands["Core.Models.PageModel.SetPage"].Execute(target.TargetPage);
            }
        }
        #endregion
    }

    /// <summary>
    /// Marks a page class with its navigation options, which PageMapping collects by Id. Defaults:
    /// going back allowed, page kept in history.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PageOptionsAttribute : Attribute
    {
        #region constructors and destructors

        public PageOptionsAttribute(string id)
        {
            Id = id;
            GoBackPossible = true;
        }

        #endregion

        #region properties

        /// <summary>
        /// Page name used as the PageMapping key and as the name passed to SetPage.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// In which view model this page is managed
        /// </summary>
        public Type ParentType { get; set; }

        public bool GoBackPossible { get; set; }

        /// <summary>
        /// When true, leaving this page does not push it onto the history.
        /// </summary>
        public bool HideFromHistory { get; set; }

        #endregion
    }
}
