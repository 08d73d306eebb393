/*
 * Forms the abstract base of an application's runtime frame: it resolves the company and
 * application names, file paths, portable mode, settings, commands and licensing, then drives
 * startup and exit. The constructor must run its steps in order, because paths feed portable-mode
 * detection, portable mode feeds settings, and the stored version is read before being
 * overwritten. ApplicationStartup then installs the log devices and applies the saved culture, and
 * ApplicationExit saves settings and tears the logging down. Log notifications flow back through
 * NewErrorLog into the warning and error counters, which raise PropertyChanged for bound views.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using SylaRa.Core.Commands;
using SylaRa.Core.Configuration;
using SylaRa.Core.Extensions;
using SylaRa.Core.Licensing;
using SylaRa.Core.Logging;
using SylaRa.Core.Logging.Behaviors;
using SylaRa.Core.Logging.Devices;
using SylaRa.Core.Models;
using SylaRa.Core.Models.SpecificModels;
using JetBrains.Annotations;

namespace SylaRa.Core.ApplicationFrame
{
    public abstract class ApplicationCore : INotifyPropertyChanged
    {
        /// <summary>
        /// Guards only the lazy creation of the legal terms model.
        /// </summary>
        private readonly Object _lockObject = new Object();

        #region Fields

        /// <summary>
        /// Set only in ApplicationStartup, so it stays null until startup runs.
        /// </summary>
        private AssemblyMonitor _assemblyMonitor = null;
        /// <summary>
        /// Wraps the text-file device and reports warnings and errors back to NewErrorLog.
        /// </summary>
        private StatisticsLogDevice _defaultLogDevice = null;
        private int _errorCount = 0;
        private String _lastErrorMessage;
        private LegalTermsModel _legalTermsModel = null;
        private int _warningCount = 0;
        private Boolean _updateAvailable;

        #endregion // Fields

        #region Constructors

        protected ApplicationCore (String companyName, String applicationName)
        {
            // Receives the raw arguments before the fallback below, so an empty name stays empty
            // here and is not replaced by the assembly metadata.
            Properties = new ApplicationProperties(companyName, applicationName);

            CompanyName = String.IsNullOrEmpty(companyName) ? Extensions.Helper.AsmData.Company : companyName;
            ApplicationName = String.IsNullOrEmpty(applicationName) ? Extensions.Helper.AsmData.Title : applicationName;

            ApplicationInformation = new ApplicationInformation();
            // Built from the resolved names, so empty arguments still produce paths named after
            // the assembly's company and title.
            Paths = new ApplicationPaths(CompanyName, ApplicationName);

            // Must run after Paths exists, since detection reads Paths.ConfigurationPath, and
            // before Settings, which takes PortableMode.
            GetPortableInformation();

            Settings = new Settings(Paths.ConfigurationPath, PortableMode, CompanyName, ApplicationName);
            Commands = new CommandSovereign();
            // Receives this instance while construction is still in progress, so it can only rely
            // on members assigned above.
            License = new LicenseHandler(this);

            // Reads the previous run's version before it is overwritten on the next line; swapping
            // the two lines would make WasUpdated always false.
            Properties.LastVersion = Settings.GetString("Version", SettingsScope.User);
            Settings.SetString("Version", Extensions.Helper.AsmData.Version, SettingsScope.User);
        }

        #endregion // Constructors

        #region Public Properties

        /// <summary>Additional informations about this application</summary>
        public ApplicationProperties Properties { get; private set; }

        /// <summary>Name of the company that is responsible for this application</summary>
        public String CompanyName { get; private set; }

        /// <summary>Name of this application</summary>
        public String ApplicationName { get; private set; }

        /// <summary>Application informations for this <see cref="ApplicationCore" />.</summary>
        public ApplicationInformation ApplicationInformation { get; private set; }

        /// <summary>File system paths used by this application</summary>
        public ApplicationPaths Paths { get; private set; }

        /// <summary>Provides access to application settings</summary>
        public Settings Settings { get; private set; }

        /// <summary>Provides access to application <see cref="Command">commands</see></summary>
        public CommandSovereign Commands { get; private set; }

        /// <summary>Gets or sets the current culture configuration</summary>
        public CultureInfo CurrentCulture { get; set; }

        /// <summary>Gets the License Handler object</summary>
        public LicenseHandler License { get; private set; }

        /// <summary>Whether the user should be prompted to ask a report should be send to the developers</summary>
        public bool AskToSendReport { get; private set; }

        /// <summary>
        /// Created on first access under the lock, so concurrent callers share a single instance
        /// for the object's lifetime.
        /// </summary>
        public LegalTermsModel LegalTermsModel
        {
            get
            {
                lock (_lockObject)
                {
                    // ReSharper disable once ConvertIfStatementToReturnStatement
                    if (_legalTermsModel != null)
                        return _legalTermsModel;

                    return _legalTermsModel = new LegalTermsModel(this);
                }
            }
        }

        /// <summary>Whether an update is available</summary>
        public Boolean UpdateAvailable
        {
            get => _updateAvailable;
            set
            {
                _updateAvailable = value;
                OnPropertyChanged("UpdateAvailable");
            }
        }

        /// <summary>Whether the application was freshly updated</summary>
        public Boolean WasUpdated
        {
            // False on a first run, where no version was stored yet; with a stored "1.0" and a
            // current "1.1" it is true.
            get => !String.IsNullOrEmpty(Properties.LastVersion) && Properties.LastVersion != Extensions.Helper.AsmData.Version;
        }

        /// <summary>Warning count for the statistics panel</summary>
        public int WarningCount
        {
            get => _warningCount;
            set
            {
                _warningCount = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                OnPropertyChanged("WarningCount");
            }
        }

        /// <summary>Last error for the statistics panel</summary>
        public String LastErrorMessage
        {
            get => _lastErrorMessage;
            set
            {
                _lastErrorMessage = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                OnPropertyChanged("LastErrorMessage");
            }
        }

        /// <summary>Error count for the statistics panel</summary>
        public int ErrorCount
        {
            get => _errorCount;
            set
            {
                _errorCount = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                OnPropertyChanged("ErrorCount");
            }
        }
        #endregion // Public Properties

        #region Presentation Properties

        /// <summary>Whether the application should run in portable mode. Loads settings from the application path.</summary>
        public Boolean PortableMode { get; private set; }

        #endregion // Presentation Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Events

        #region Public Methods & Virtual Overrides

        public void ApplicationStartup(String[] arguments)
        {
            // Runs first so that a bad culture name found below can already be logged.
            InitializeLogger(arguments);
            CurrentCulture = CultureInfo.CurrentCulture;

            String culture = Settings.GetString("Culture", SettingsScope.User);

            if (!String.IsNullOrEmpty(culture))
            {
                try
                {
                    // An unknown or malformed name throws an ArgumentException, and CurrentCulture
                    // then keeps the system culture assigned above.
                    var cultureInfo = new CultureInfo(culture);
                    CurrentCulture = cultureInfo;
                }
                catch (ArgumentException ex)
                {
                    Log.Exception(ex);
                }
            }

            // Both the formatting culture and the resource-lookup culture of the calling thread
            // take the chosen culture.
            Thread.CurrentThread.CurrentCulture = CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;

            _assemblyMonitor = new AssemblyMonitor();
            _assemblyMonitor.Start ( );
        }

        private void InitializeLogger(String[] arguments)
        {
            // The log file's path is published through Paths.LogFileName so other code can locate
            // it.
            var logDevice = new TextFileLogDevice(new ArchiveToZipBehavior(), CompanyName, ApplicationName);
            Paths.LogFileName = logDevice.FileName;

            _defaultLogDevice = new StatisticsLogDevice(logDevice) {NotificationTypes = LogTypes.Warning | LogTypes.Exception | LogTypes.Error | LogTypes.Fatal};
            _defaultLogDevice.NewLog += NewErrorLog;

            // Clears any previously registered devices so that repeated initialization does not
            // log twice.
            Log.DisposeAllLogDevices();

            const LogTypes logTypes = Log.AllLogTypes;

            Log.AddLogDevice(_defaultLogDevice, logTypes);

            // Index 0 is the line break, so the header reads title, version and build time on the
            // first line, then local and UTC start time on the second.
            var initMessage = StringExtensions.FormatSafe(
                "{1} - {2} ({3} UTC){0}" + "Started: {4} ({5} UTC){0}",
                Environment.NewLine,
                Extensions.Helper.AsmData.Title,
                Extensions.Helper.AsmData.InformationalVersion,
                Extensions.Helper.AsmData.BuildDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));

            if (Helper.GlobalProperties.Instance.IsDebug)
                initMessage += StringExtensions.FormatSafe("Debug mode active{0}", Environment.NewLine);

            if (Helper.GlobalProperties.Instance.IsMono)
                initMessage += StringExtensions.FormatSafe("Running on Mono{0}", Environment.NewLine);

            // The machine identifier is formatted first, so the outer call only appends the line
            // break.
            initMessage += StringExtensions.FormatSafe(
                @"Machine identifier: {0}".FormatInvariant(License.MachineIdentifier),
                Environment.NewLine);

            Log.Raw(initMessage);

            // Log startup arguments
            if (arguments != null)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    Log.Info(StringExtensions.FormatSafe("Startup argument {0}: {1}", i + 1, arguments[i]));

                    // Only the exact token "-advanced" enables advanced logging; any other
                    // argument is just logged.
                    if (arguments[i] == "-advanced")
                        Log.AdvancedLogging = true;
                }
            }

            // Debug builds or the user setting also enable it, and nothing here turns it off
            // again.
            if (Helper.GlobalProperties.Instance.IsDebug || Settings.GetBoolean("AdvancedLogging", SettingsScope.User, false))
                Log.AdvancedLogging = true;
        }

        public virtual void ApplicationExit()
        {
            // Stores the culture name that ApplicationStartup reads on the next launch.
            Settings.SetString("Culture", CurrentCulture.Name, SettingsScope.User);
            Settings.SaveSettings();

            // Runs after saving, so failures during the save can still reach the log.
            Log.DisposeAllLogDevices();
        }

        // Allows notification of property changes
        protected void OnPropertyChanged(String propertyName)
        {
            // Copying the delegate first keeps a handler that unsubscribes between the null check
            // and the call from causing a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A warning raises only WarningCount. An error raises ErrorCount and sets AskToSendReport.
        /// Any other log type raises ErrorCount alone. Every case, warnings included, overwrites
        /// LastErrorMessage.
        /// </summary>
        private void NewErrorLog(object sender, NewLogEventArgs e)
        {
            if (e.LogType == LogTypes.Warning)
            {
                ++WarningCount;
            }
            else if (e.LogType == LogTypes.Error)
            {
                ++ErrorCount;

                AskToSendReport = true; // Ask for every error
            }
            else
                ++ErrorCount;

            LastErrorMessage = e.Message;
        }

        /// <summary>Detects whether the program should be run in portable mode</summary>
        private void GetPortableInformation()
        {
            try
            {
                // Portable mode is on only if a file named portable.config exists in the
                // configuration directory; if the check throws, PortableMode keeps its default of
                // false.
                PortableMode = System.IO.File.Exists(System.IO.Path.Combine(Paths.ConfigurationPath, "portable.config"));
            }
            catch (ArgumentException ex)
            {
                Log.Exception(ex);
            }
            catch (System.IO.IOException ex)
            {
                Log.Exception(ex);
            }
            catch (NotSupportedException ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// A public entry point to the protected Initialization hook, which derived classes
        /// override.
        /// </summary>
        public void StartInitialization()
        {
            Initialization();
        }

        /// <summary>Is executed when the program has been initialized and before the global error handling has been activated.</summary>
        protected virtual void Initialization()
        {
        }

        #endregion // Public Methods & Virtual Overrides
    }
}
