/*
 * Drives ApplicationCore, its settings, command registry, licence handler and legal-terms model,
 * and PageMangerModel's page history, against real files. A second core built after SaveSettings
 * is how each test checks that something persisted. The constructor redirects the XDG variables
 * before any core exists. Dispose then undoes process-wide state (log devices, advanced logging,
 * thread cultures) and deletes the authority file, the configuration folder if the test created
 * it, the machine-wide company folder and the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Input;
using LicenseServer;
using SylaRa.Core.ApplicationFrame;
using SylaRa.Core.Commands;
using SylaRa.Core.Configuration;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Licensing;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.Core.Models.SpecificModels;
using Xunit;

namespace SylaRa.Tests
{
    /// <summary>
    /// 006 jobs through ApplicationCore, LicenseHandler and PageMangerModel. XDG folders point at a
    /// temp folder; what lands beside the tests (Configuration, authority.dat) or under
    /// CommonApplicationData is removed afterwards.
    /// </summary>
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// Dispose deletes the whole folder of this name under CommonApplicationData, so it must
        /// not be a company whose machine-wide data should survive.
        /// </summary>
        private const string Company = "SylaRaCoreTests";
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own value. Every
        /// core from NewCore within one test shares it and reads what the others saved.
        /// </summary>
        private readonly string _app = "App" + Guid.NewGuid().ToString("N");
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "SylaRaCoreTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before any test runs, because ApplicationStartup changes the thread culture
        /// (see the de-DE assertion); Dispose puts both cultures back.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        /// <summary>
        /// Lets Dispose delete the configuration folder only when this test created it.
        /// </summary>
        private readonly bool _hadConfiguration;

        public CoreTests()
        {
            // Set before the ApplicationPaths built two lines below, so that the paths it reports
            // are computed with the redirected folders.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_temp, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_temp, "config"));
            _hadConfiguration = Directory.Exists(new ApplicationPaths(Company, _app).ConfigurationPath);
        }

        public void Dispose()
        {
            // Log devices opened by ApplicationStartup are released before the folders are
            // deleted, since an open log file could make Directory.Delete fail.
            Log.DisposeAllLogDevices();
            Log.AdvancedLogging = false;
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            var paths = new ApplicationPaths(Company, _app);
            // File.Delete raises no error for a file that does not exist, so tests that never
            // write an authority file still clean up.
            File.Delete(paths.AuthorityFile);
            if (!_hadConfiguration && Directory.Exists(paths.ConfigurationPath))
                Directory.Delete(paths.ConfigurationPath, true);
            var machine = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Company);
            if (Directory.Exists(machine))
                Directory.Delete(machine, true);
            if (Directory.Exists(_temp))
                Directory.Delete(_temp, true);
        }

        /// <summary>
        /// Each call builds a separate core on the same company and application. Tests call it
        /// again after SaveSettings to read back what an earlier core stored.
        /// </summary>
        private TestCore NewCore()
        {
            return new TestCore(Company, _app);
        }

        [Fact]
        public void StartupLogsBannerHonoursAdvancedAndCultureAndExitStoresThem()
        {
            // This first core only seeds the user-scope Culture and saves it, so the next core
            // starts with de-DE read from disk.
            var first = NewCore();
            first.Settings.SetString("Culture", "de-DE", SettingsScope.User);
            first.Settings.SaveSettings();

            var core = NewCore();
            core.ApplicationStartup(new[] {"-advanced"});
            Assert.True(Log.AdvancedLogging);
            Assert.Equal("de-DE", core.CurrentCulture.Name);
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);

            // Changing the culture after startup and then exiting; the fresh core on the last line
            // of the test shows that ApplicationExit saved it.
            core.CurrentCulture = new CultureInfo("fr-FR");
            core.ApplicationExit();

            // Startup arguments are logged counted from 1, so the single argument appears as
            // "Startup argument 1".
            string log = File.ReadAllText(core.Paths.LogFileName);
            Assert.Contains("Started: ", log);
            Assert.Contains("Machine identifier: " + core.License.MachineIdentifier, log);
            Assert.Contains("Startup argument 1: -advanced", log);
            Assert.Equal("fr-FR", NewCore().Settings.GetString("Culture", SettingsScope.User));
        }

        [Fact]
        public void SettingsOfEachScopeSurviveSaving()
        {
            var core = NewCore();
            // One key in three scopes with three value types: reading each back with its own type
            // shows the scopes are kept apart.
            Assert.True(core.Settings.SetString("Name", "application", SettingsScope.Application));
            Assert.True(core.Settings.SetInteger("Name", 7, SettingsScope.Machine));
            Assert.True(core.Settings.SetDouble("Name", 2.5, SettingsScope.User));
            core.Settings.SaveSettings();

            // Read through a bare Settings on the same configuration path rather than through a
            // core.
            var settings = new Settings(core.Paths.ConfigurationPath, false, Company, _app);
            Assert.Equal("application", settings.GetString("Name", SettingsScope.Application));
            Assert.Equal(7, settings.GetInteger("Name", SettingsScope.Machine));
            Assert.Equal(2.5, settings.GetDouble("Name", SettingsScope.User));
            // a value read under another type gives the type's sentinel
            Assert.Equal(int.MinValue, settings.GetInteger("Name", SettingsScope.User));
        }

        [Fact]
        public void SetPageKeepsHistoryAndGoBackReturns()
        {
            var pages = new TestPages(NewCore());
            // Traced: B pushes A and C pushes B. When D replaces C, the two false flags given with
            // C keep C out of the history, leaving A, B.
            pages.SetPage("A");
            pages.SetPage("B");
            pages.SetPage("C,false,false");
            pages.SetPage("D");
            Assert.Equal(new[] {"A", "B"}, pages.LastPages);
            Assert.True(pages.GoBackPossible);

            // GoBack through the command registry takes B off the top of the history and leaves A.
            pages.Core.Commands["Core.Models.PageModel.GoBack"].Execute(null);
            Assert.Equal("B", pages.ActivePage);
            Assert.Equal(new[] {"A"}, pages.LastPages);

            // The command parameter uses the same comma-separated form; with both flags true the
            // history is emptied, so GoBackPossible turns false.
            pages.Core.Commands["Core.Models.PageModel.SetPage"].Execute("E,true,true");
            Assert.Equal("E", pages.ActivePage);
            Assert.Empty(pages.LastPages);
            Assert.False(pages.GoBackPossible);

            // a page twice in the history: the entry on top is the one taken
            var twice = new TestPages(NewCore());
            foreach (var page in new[] {"A", "B", "C", "A", "D", "A", "E"})
                twice.SetPage(page);
            Assert.Equal(new[] {"A", "B", "C", "D", "A"}, twice.LastPages);
            // The last entry, A, is taken even though A also heads the history; the earlier A
            // stays in place.
            twice.Core.Commands["Core.Models.PageModel.GoBack"].Execute(null);
            Assert.Equal("A", twice.ActivePage);
            Assert.Equal(new[] {"A", "B", "C", "D"}, twice.LastPages);
        }

        [Fact]
        public void GoHomeChoosesPageFromTermsLicenceAndUpdate()
        {
            var old = NewCore();
            // An earlier core stores this Version so that the later GoHome with true has a saved
            // version to compare against.
            old.Settings.SetString("Version", "0.0.0.1", SettingsScope.User);
            old.Settings.SaveSettings();

            var core = NewCore();
            var pages = new TestPages(core);
            // TestPages overrides RunInitialization and LoadLicense with empty bodies, so no
            // licence is loaded and the state is set by hand below.
            pages.StartInitialization(false);
            // Terms not yet accepted: GoHome lands on About before any licence check.
            Assert.Equal("About", pages.ActivePage);

            core.LegalTermsModel.AcceptTerms();
            pages.Core.Commands["Core.Models.PageModel.GoHome"].Execute(null);
            Assert.Equal("InvalidLicense", pages.ActivePage);

            // LicenseState is set directly, bypassing licence validation.
            core.License.LicenseState = LicenseState.Valid;
            pages.Core.Commands["Core.Models.PageModel.GoHome"].Execute(true);
            Assert.Equal("ChangeLog", pages.ActivePage);
            // Saved after the ChangeLog step so the next core starts from the settings as GoHome
            // left them, and then reaches Home instead of ChangeLog.
            core.Settings.SaveSettings();

            var next = NewCore();
            var nextPages = new TestPages(next);
            nextPages.StartInitialization(false);
            // The next core skips About, so the accepted terms persisted, but the licence state
            // did not.
            Assert.Equal("InvalidLicense", nextPages.ActivePage);
            next.License.LicenseState = LicenseState.Valid;
            nextPages.Core.Commands["Core.Models.PageModel.GoHome"].Execute(null);
            Assert.Equal("Home", nextPages.ActivePage);
        }

        [Fact]
        public void CommandsAreFoundByIdAndShortcutsGoToTheSovereign()
        {
            var core = NewCore();
            var sovereign = new RecordingSovereign();
            // Assigned before TestPages exists, because constructing it registers the GoHome
            // shortcut; Single also shows exactly one shortcut was registered.
            core.Commands.KeyboardShortcutSovereign = sovereign;
            new TestPages(core);

            Assert.Same(core.License.ImportLicenseCommand, core.Commands["Core.Licensing.ImportLicense"]);
            var home = sovereign.Registered.Single();
            Assert.Equal("Core.Models.PageModel.GoHome", home.Identifier);
            Assert.Equal(Key.H, home.Key);
            Assert.Equal(ModifierKeys.Control, home.KeyModifier);

            // An unknown identifier gives a NotFoundCommand rather than null or an exception, and
            // executing it does not throw.
            var missing = core.Commands["No.Such.Command"];
            Assert.IsType<NotFoundCommand>(missing);
            missing.Execute(null);

            // Unregistering also reports to the sovereign, and the lookup afterwards falls back to
            // NotFoundCommand.
            core.Commands.UnregisterCommand("Core.Models.PageModel.GoHome");
            Assert.Equal(new[] {"Core.Models.PageModel.GoHome"}, sovereign.Unregistered);
            Assert.IsType<NotFoundCommand>(core.Commands["Core.Models.PageModel.GoHome"]);
        }

        [Fact]
        public void AssertThrowsTheAskedExceptionWithOrWithoutMessage()
        {
            Assert.Throws<CoreContractException>(() => CoreAssert.Assert<CoreContractException>(false));
            // A given message reaches the exception unchanged.
            Assert.Equal("broken", Assert.Throws<CoreContractException>(() => CoreAssert.Assert<CoreContractException>(false, "broken")).Message);
        }

        [Fact]
        public void LegalTermsAreHashedAndAcceptanceFollowsTheHash()
        {
            var core = NewCore();
            LegalTermsModel legal = core.LegalTermsModel;
            legal.LoadResourceInformation();
            Assert.Contains("InfoRestSharp", legal.ResourceInformation.Keys);
            Assert.Contains("InfoRhinoLicensing", legal.ResourceInformation.Keys);
            // LegalNoticeLookalike's instance and null properties are passed over
            Assert.DoesNotContain("InfoOfAnInstance", legal.ResourceInformation.Keys);
            Assert.DoesNotContain("InfoMissing", legal.ResourceInformation.Keys);
            Assert.False(legal.IsLegalAccepted);

            // Acceptance survives SaveSettings and is seen by a new core's LegalTermsModel.
            legal.AcceptTerms();
            core.Settings.SaveSettings();
            var next = NewCore();
            next.LegalTermsModel.LoadResourceInformation();
            Assert.True(next.LegalTermsModel.IsLegalAccepted);

            // Overwriting the stored LegalHash makes a new LegalTermsModel treat the terms as not
            // accepted, since acceptance follows the hash.
            next.Settings.SetString("LegalHash", "changed notices", SettingsScope.User);
            var changed = new LegalTermsModel(next);
            changed.LoadResourceInformation();
            Assert.False(changed.IsLegalAccepted);

            // Rejecting stores LegalAccepted as 0 in user scope.
            legal.RejectTerms();
            Assert.False(legal.IsLegalAccepted);
            Assert.Equal(0, core.Settings.GetLong("LegalAccepted", SettingsScope.User));
        }

        [Fact]
        public void WrongSimpleCodeIsRefusedAndStateTextFollows()
        {
            var license = NewCore().License;
            // A twelve-character code and a short one are both refused, and the state stays
            // Invalid.
            Assert.False(license.ApplySimpleLicense("A12345678901"));
            Assert.False(license.ApplySimpleLicense("short"));
            Assert.Equal(LicenseState.Invalid, license.LicenseState);
            Assert.Equal("The license is invalid.", license.LicenseStateString);

            // For Expired, the state text includes the expiration date in the UI culture's
            // short-date form.
            license.LicenseState = LicenseState.Expired;
            license.ExpirationDate = new DateTime(2020, 3, 4);
            Assert.Contains(new DateTime(2020, 3, 4).ToString("d", CultureInfo.CurrentUICulture), license.LicenseStateString);
        }

        [Fact]
        public void ImportRefusedFileCopiesNothingAndRemoveBacksUp()
        {
            var core = NewCore();
            var license = core.License;
            Directory.CreateDirectory(_temp);
            var offered = Path.Combine(_temp, "offered.xml");
            File.WriteAllText(offered, "<license/>");
            // Replaced by a delegate that always answers UnknownAuthority, so the import is
            // refused whatever the file holds.
            license.ValidateLicenseFile = file => LicenseState.UnknownAuthority;

            core.Commands["Core.Licensing.ImportLicense"].Execute(offered);
            // The refusal is recorded in LastError rather than thrown out of Execute, and no
            // licence file is copied.
            Assert.IsType<ExpectedException>(license.LastError);
            Assert.False(File.Exists(core.Paths.LicenseFile));
            Assert.False(license.RestartToApply);

            // A source file that does not exist shows up as a FileNotFoundException in LastError.
            core.Commands["Core.Licensing.ImportLicense"].Execute(Path.Combine(_temp, "missing.xml"));
            Assert.IsType<FileNotFoundException>(license.LastError);

            Directory.CreateDirectory(Path.GetDirectoryName(core.Paths.LicenseFile));
            // A licence file is planted so RemoveLicense has something to back up before deleting
            // it.
            File.WriteAllText(core.Paths.LicenseFile, "<old/>");
            core.Commands["Core.Licensing.RemoveLicense"].Execute(null);
            Assert.False(File.Exists(core.Paths.LicenseFile));
            Assert.Equal("<old/>", File.ReadAllText(license.BackupLicenseFile));
            Assert.Equal(LicenseState.NotFound, license.LicenseState);
            Assert.Equal("---", license.Licensee);
            // After removal the state is NotFound, the licensee shows "---", and a restart is
            // requested.
            Assert.True(license.RestartToApply);
        }

        [Fact]
        public void OfflineRequestWritesRequestFileOrReportsMissingAuthority()
        {
            var core = NewCore();
            var data = new RequestData {ActivationCode = "CODE-1", Email = "a@b.c"};
            var requestFile = Path.Combine(_temp, "request.txt");

            // With no authority file, the offline request returns an error and writes no request
            // file.
            var missing = core.License.RequestLicense(data, false, requestFile);
            Assert.Equal("E6HB05S: The authority file is missing.", missing.Error.Message);
            Assert.False(File.Exists(requestFile));

            // Nothing listens on port 1, so success below shows the offline path writes the
            // request file without contacting the server.
            File.WriteAllText(core.Paths.AuthorityFile, "Authority=TestAuthority\r\nLicenseServer=http://127.0.0.1:1/\r\n");
            var result = core.License.RequestLicense(data, false, requestFile);
            Assert.Null(result.Error);
            Assert.Equal(true, result.Content);
            // The request file holds key=value lines ended by CRLF, including the machine
            // identifier and the authority name.
            string text = File.ReadAllText(requestFile);
            Assert.Contains("ActivationCode=CODE-1\r\n", text);
            Assert.Contains("Email=a@b.c\r\n", text);
            Assert.Contains("MachineIdentifier=" + core.License.MachineIdentifier + "\r\n", text);
            Assert.Contains("Authority=TestAuthority", text);
        }

        [Fact]
        public void OnlineRequestIsRefusedByTheServer()
        {
            var core = NewCore();
            var data = new RequestData {ActivationCode = "CODE-1"};

            // Online with no authority file, the error carries this prefix; an authority file
            // without the Authority or LicenseServer entries gets the full message below.
            Assert.StartsWith("E6IDZSS: ", core.License.RequestLicense(data, true, null).Error.Message);
            File.WriteAllText(core.Paths.AuthorityFile, "Release=1\r\n");
            Assert.Equal("E6IDZSS: The authority file names no authority or no license server.", core.License.RequestLicense(data, true, null).Error.Message);

            // Binding port 0 lets the system pick a free port; stopping the listener frees it for
            // RefusingLicenseServer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new RefusingLicenseServer(port))
            {
                server.Start();
                File.WriteAllText(core.Paths.AuthorityFile, "Authority=TestAuthority\r\nLicenseServer=" + server.Address + "\r\nRelease=1\r\n");
                // The server's refusal surfaces as status 403 with a message containing "refused",
                // and the licence state becomes Unknown.
                var result = core.License.RequestLicense(data, true, null);
                Assert.Equal(403, result.HttpStatusCode);
                Assert.Contains("refused", result.Error.Message);
                Assert.Equal(LicenseState.Unknown, core.License.LicenseState);

                var user = new RequestData {City = "c", Country = "c", Email = "a@b.c", Firstname = "f", Company = "c", StreetAddress = "s", Surname = "s", Phone = "1", Zip = "1", Password = "12345"};
                // A five-character password throws ExpectedException before any request. Six
                // characters get through to the server, which answers 403.
                Assert.Throws<ExpectedException>(() => core.License.RequestCreateUser(user));
                user.Password = "123456";
                Assert.Equal(403, core.License.RequestCreateUser(user).HttpStatusCode);
            }
        }

        private class TestCore : ApplicationCore
        {
            public TestCore(string company, string application) : base(company, application)
            {
            }
        }

        /// <summary>
        /// Passes null as the first base argument. The empty overrides keep StartInitialization
        /// from loading a licence and make Destroy do nothing.
        /// </summary>
        private class TestPages : PageMangerModel
        {
            public TestPages(ApplicationCore core) : base(null, core)
            {
            }

            public override void Destroy(DestroyReason reason, string details)
            {
            }

            protected override void RunInitialization()
            {
            }

            protected override void LoadLicense()
            {
            }
        }

        /// <summary>
        /// Records every shortcut registration and unregistration in call order, for the assertions
        /// on the command registry.
        /// </summary>
        private class RecordingSovereign : IKeyboardShortcutSovereign
        {
            public readonly List<CommandInfo> Registered = new List<CommandInfo>();
            public readonly List<string> Unregistered = new List<string>();

            public void RegisterShortcut(CommandInfo commandInfo)
            {
                Registered.Add(commandInfo);
            }

            public void UnregisterShortcut(string identifier)
            {
                Unregistered.Add(identifier);
            }
        }

        /// <summary>Named like a legal resource, with Info properties that hold no notice.</summary>
        private class LegalNoticeLookalike
        {
            public string InfoOfAnInstance => "not static";
            public static string InfoMissing => null;
        }

        /// <summary>
        /// Plain property bag; anything a test leaves unset stays null, false or the default
        /// RequestType.
        /// </summary>
        private class RequestData : ILicenseRequestData
        {
            public string ActivationCode { get; set; }
            public string AccessToken { get; set; }
            public string MachineName { get; set; }
            public string Company { get; set; }
            public string JobTitle { get; set; }
            public string Firstname { get; set; }
            public string Surname { get; set; }
            public string StreetAddress { get; set; }
            public string Zip { get; set; }
            public string City { get; set; }
            public string Country { get; set; }
            public string Phone { get; set; }
            public string Email { get; set; }
            public string Password { get; set; }
            public string VatId { get; set; }
            public bool MarketingAccepted { get; set; }
            public RequestType RequestType { get; set; }
        }
    }
}
