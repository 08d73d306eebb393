/*
 * Tracks the application's license state for UI binding and talks to a license server. The
 * constructor registers import and remove commands. Importing checks a chosen file through the
 * pluggable ValidateLicenseFile delegate, copies it to the core's license path and sets
 * RestartToApply. Removing backs the file up, deletes it and resets the bound properties. All
 * online calls (activation, license check, ordering, user registration, login, salt and password
 * reset) go through ServerRequest, which reads the authority file for the server address and
 * headers and deserializes the JSON reply into a CommunicationDTO. Offline requests write a text
 * request file instead, and a hardware-derived MachineIdentifier feeds both the requests and the
 * code check in ApplySimpleLicense.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using SylaRa.Core.Commands;
using SylaRa.Core.ApplicationFrame;
using SylaRa.Core.Extensions;
using SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Helper;
using SylaRa.Core.Localization.LibResources;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.Core.Exceptions;
using RestSharp;
using RestSharp.Deserializers;
using System.Web.Script.Serialization;
using System.Management;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SylaRa.Core.Localization;

namespace SylaRa.Core.Licensing
{
    /// <summary>
    /// Setters raise change notifications by property name so a bound view refreshes, so renaming a
    /// property means changing its string too. Failures are mostly reported through LastError or a
    /// CommunicationDTO Error rather than thrown; the registration check is the exception.
    /// </summary>
    public class LicenseHandler : NotifyPropertyChanged
    {
        private readonly ApplicationCore _core;


        /// <summary>
        /// Milliseconds, set on each RestRequest in ServerRequest; the RestClient gets its own
        /// separate 20000 ms timeout.
        /// </summary>
        private const int _timeout = 40000;

        private string _identifier;
        private DateTime _expirationDate;
        private LicenseCategory _licenseCategory;
        private LicenseState _licenseState;
        private string _licensee;

        /// <summary>
        /// The import and remove commands set this after changing the file on disk. The in-memory
        /// license properties are not reloaded by import, so the new file only takes effect after a
        /// restart.
        /// </summary>
        private bool _restartToApply;
        /// <summary>
        /// Cache for MachineIdentifier, computed once per instance on first read.
        /// </summary>
        private string _machineIdentifier;
        /// <summary>
        /// Cache for Edition, filled lazily from Attributes. It is not reset when Attributes is
        /// cleared or refilled.
        /// </summary>
        private string _edition;
        private Exception _lastError;

        /// <summary>
        /// Registers the commands under fixed names in the core's command registry, so other code
        /// can invoke them by name. Licensee starts as the placeholder "---", the same value the
        /// remove command restores.
        /// </summary>
        public LicenseHandler(ApplicationCore core)
        {
            _core = core;
            Licensee = "---";
            Attributes = new ObservableCollection<KeyValuePair<string, string>>();
            ImportLicenseCommand = new DelegateCommand(ExecuteImportLicenseCommand);
            core.Commands.RegisterCommand("Core.Licensing.ImportLicense", ImportLicenseCommand);
            core.Commands.RegisterCommand("Core.Licensing.RemoveLicense", new DelegateCommand(ExecuteRemoveLicenseCommand));
        }

        public LicenseCategory LicenseCategory
        {
            get { return _licenseCategory; }
            set { _licenseCategory = value; OnPropertyChanged("LicenseCategory"); }
        }

        public LicenseState LicenseState
        {
            // When GlobalProperties reports debug mode and a file named "nolicense" exists in the
            // current working directory, the getter reports Valid whatever the stored state. The
            // setter also notifies LicenseStateString because that text is built from the state.
            get { return GlobalProperties.Instance.IsDebug && File.Exists("nolicense") ? LicenseState.Valid : _licenseState; }
            internal set { _licenseState = value; OnPropertyChanged("LicenseState"); OnPropertyChanged("LicenseStateString"); }
        }

        public string Edition
        {
            get
            {
                if (!string.IsNullOrEmpty(_edition))
                    return _edition;
                // The key match is case-insensitive through upper-casing. With no match,
                // FirstOrDefault yields a default pair whose Value is null, so Edition returns
                // null and searches again on the next read.
                var editionKvp = Attributes.FirstOrDefault(a => a.Key.ToUpperInvariant() == "EDITION");
                _edition = editionKvp.Value;
                return _edition;
            }
        }

        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; OnPropertyChanged("Identifier"); }
        }
        
        public DateTime ExpirationDate
        {
            get { return _expirationDate; }
            set { _expirationDate = value; OnPropertyChanged("ExpirationDate"); }
        }

        public string Licensee
        {
            get { return _licensee; }
            internal set { _licensee = value; OnPropertyChanged("Licensee"); }
        }

        /// <summary>
        /// Free-form license attributes, for example Edition and License Version as filled by
        /// ApplySimpleLicense; the remove command clears it.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> Attributes { get; private set; }

        /// <summary>
        /// Each command clears this first, so it only describes the most recent import or remove.
        /// </summary>
        public Exception LastError
        {
            get { return _lastError; }
            private set { _lastError = value; OnPropertyChanged("LastError"); }
        }

        /// <summary>
        /// Path of the backup made by the remove command, or null when no backup was made.
        /// </summary>
        public string BackupLicenseFile { get; set; }

        public string MachineIdentifier
        {
            get
            {
                if (_machineIdentifier != null)
                    return _machineIdentifier;

                string t;
                try
                {
                    // MachineName can throw InvalidOperationException; the fixed fallback keeps
                    // the identifier computable on such machines.
                    t = Environment.MachineName;
                }
                catch (InvalidOperationException e)
                {
                    Log.Warning("Error getting machine name - {0}: {1}".FormatInvariant(e.GetType(), e.Message));
                    t = "no-machine-name";
                }

                // Appends the 64-bit flag ("True"/"False"), the system directory, the processor
                // count and a fixed suffix. Changing any of these changes every machine's
                // identifier, and with it every code checked by ApplySimpleLicense.
                t += Environment.Is64BitOperatingSystem.ToString(CultureInfo.InvariantCulture) + Environment.SystemDirectory + Environment.ProcessorCount + "gh6iG";
                ManagementObjectSearcher searcher;
                ManagementObjectCollection moc;
                try
                {
                    // Each motherboard with a non-empty serial number appends "-" plus that
                    // serial. Any failure, such as WMI being unavailable, is logged, and the
                    // identifier is built from the environment data alone.
                    searcher = new ManagementObjectSearcher("SELECT * FROM Win32_baseboard");
                    moc = searcher.Get();
                    foreach (var o in moc)
                    {
                        var s = o["SerialNumber"];
                        var serialNumber = s != null ? s.ToString() : null;
                        t += string.IsNullOrEmpty(serialNumber) ? string.Empty : "-" + serialNumber;
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Error getting Win32_baseboard - {0}: {1}".FormatInvariant(e.GetType(), e.Message));
                }

                // Hashes the combined string to 32 bits and formats it as uppercase hex without
                // padding, giving at most 8 digits.
                string machine32Code = FnvHash.GetHash(t, 32).ToString("X", CultureInfo.InvariantCulture) ?? "0W6G83FF39KN45S";
                // Example: hash 0x1A0F3C21 gives "1A0F3C21". Dropping the first digit leaves
                // "A0F3C21". Mapping 0→X gives "AXF3C21", then 1→N gives "AXF3C2N". Padding with V
                // makes "AXF3C2NVVVVV". At most 7 characters remain after the substring, so the
                // result is always exactly 12.
                machine32Code = machine32Code.Substring(1);
                machine32Code = machine32Code.Replace('0', 'X');
                machine32Code = machine32Code.Replace('1', 'N');
                if (machine32Code.Length < 12)
                    machine32Code += new string('V', 12 - machine32Code.Length);
                _machineIdentifier = machine32Code;
                return _machineIdentifier;
            }
        }

        public bool RestartToApply
        {
            get { return _restartToApply; }
            set { _restartToApply = value; OnPropertyChanged("RestartToApply"); }
        }

        public bool LicenseFileExists { get; set; }

        /// <summary>
        /// Set by the host application. When null, import skips validation and copies any existing
        /// file.
        /// </summary>
        public Func <string, LicenseState> ValidateLicenseFile { get; set; }

        public string LicenseStateString
        {
            // Builds a resource key from the state, for example state Valid gives
            // "R0002LicenseStateValid". If no resource has that key, the key itself becomes the
            // format. Any {0} in the format is filled with ExpirationDate in the current UI
            // culture.
            get { var fomatter = "R0002LicenseState{0}".FormatInvariant(LicenseState);
                fomatter = LangCore.ResourceManager.GetString(fomatter) ?? fomatter;
                return String.Format(CultureInfo.CurrentUICulture, fomatter, ExpirationDate);
            }
        }

        public ICommand ImportLicenseCommand { get; private set; }
        /// <summary>
        /// The command parameter is expected to be the source path as a string; any other type
        /// counts as a missing file.
        /// </summary>
        private void ExecuteImportLicenseCommand(object licenseFile)
        {
            LastError = null;

            string fileName = licenseFile as string;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                // Here LicenseFileExists describes the chosen source file, not the installed
                // license.
                LicenseFileExists = false;
                string t = "Unable to find license file {0}".FormatInvariant(fileName);
                Log.Error(t);
                LastError = CoreAssert.CreateException<FileNotFoundException>(t);
                return;
            }

            LicenseFileExists = true;

            if (ValidateLicenseFile != null)
            {
                LicenseState l = ValidateLicenseFile(fileName);
                if (ValidateLicenseFile != null && l != LicenseState.Valid)
                {
                    string t = "Invalid license file provided: {0}".FormatInvariant(l);
                    Log.Info(t);
                    LastError = CoreAssert.CreateException<ExpectedException>(t);
                    return;
                }
            }

            // Overwrites any license already at the core's license path.
            var ex = CopyLicenseFile(fileName);
            if (ex != null)
            {
                LastError = ex;
                var t = "Unable to copy license file - {0}: {1}".FormatInvariant(ex.GetType(), ex.Message);
                Log.Error(t);
                return;
            }

            // Only the file on disk has changed. LicenseState, Licensee and the other properties
            // keep their old values.
            RestartToApply = true;
            
        }


        /// <summary>
        /// Returns the caught exception instead of throwing, so the caller can store it in
        /// LastError. Exception types other than the four listed still propagate.
        /// </summary>
        private Exception CopyLicenseFile(string fileName)
        {
            Exception exception = null;
            try
            {
                File.Copy(fileName, _core.Paths.LicenseFile, true);
            }
            catch (ArgumentException e)
            {
                exception = e;
            }
            catch (IOException e)
            {
                exception = e;
            }
            catch (UnauthorizedAccessException e)
            {
                exception = e;
            }
            catch (NotSupportedException e)
            {
                exception = e;
            }
            return exception;
        }


        /// <summary>
        /// If no license file exists, the method returns silently with LastError null. The backup
        /// path only swaps the extension, e.g. license.lic becomes license.backup.xml. The copy
        /// runs before the delete, so a failed copy leaves the license in place. If the delete
        /// fails after a successful copy, BackupLicenseFile is set but the license remains and the
        /// properties are unchanged.
        /// </summary>
        private void ExecuteRemoveLicenseCommand(object obj)
        {
            LastError = null;
            BackupLicenseFile = null;
            if (!File.Exists(_core.Paths.LicenseFile))
            {
                return;
            }
            try
            {
                var backupFile = Path.ChangeExtension(_core.Paths.LicenseFile, ".backup.xml");
                File.Copy(_core.Paths.LicenseFile, backupFile, true);
                BackupLicenseFile = backupFile;
                File.Delete(_core.Paths.LicenseFile);
                RestartToApply = true;
                Licensee = "---";
                LicenseState = LicenseState.NotFound;
                ExpirationDate = new DateTime();
                Attributes.Clear();
            }
            catch (ArgumentException e)
            {
                LastError = e;
                Log.Error("Unable to backup license file - {0}: {1}".FormatInvariant(e.GetType(), e.Message));
            }
            catch (IOException e)
            {
                LastError = e;
                Log.Error("Unable to backup license file - {0}: {1}".FormatInvariant(e.GetType(), e.Message));
            }
            catch (UnauthorizedAccessException e)
            {
                LastError = e;
                Log.Error("Unable to backup license file - {0}: {1}".FormatInvariant(e.GetType(), e.Message));
            }
            catch (NotSupportedException e)
            {
                LastError = e;
                Log.Error("Unable to backup license file - {0}: {1}".FormatInvariant(e.GetType(), e.Message));
            }
        }

        /// <summary>
        /// Offline mode writes a request file at fileName; online mode ignores fileName and posts
        /// an activation to the server.
        /// </summary>
        public CommunicationDTO RequestLicense(ILicenseRequestData requestData, bool online, string fileName)
        {
            if (!online)
                return RequestLicenseOffline(requestData, fileName);

            return RequestLicenseOnline(requestData);
        }

        /// <summary>
        /// Needs Authority and LicenseServer entries from the authority file; if either is missing
        /// or the file is absent, an error DTO is returned without any network call. The reply body
        /// is deserialized as JSON into CommunicationDTO. An ArgumentException or
        /// InvalidOperationException while parsing becomes an error DTO whose message is the
        /// exception type and message.
        /// </summary>
        private CommunicationDTO ServerRequest(RestRequest request)
        {
            CommunicationDTO result = null;
            
            request.Timeout = _timeout;

            var authorityData = GetAuthorityData();
            // GetAuthorityData returns null when the authority file is missing, so the
            // null-conditional leaves all three values null in that case.
            var authority = authorityData?.TryGetValue("Authority", null);
            var serverUri = authorityData?.TryGetValue("LicenseServer", null);
            var release = authorityData?.TryGetValue("Release", null);


            if (string.IsNullOrEmpty(authority) ||
                    string.IsNullOrEmpty(serverUri))
            {

                var err = ErrorCodes.Get("E6IDZSS");
                Log.Error(err);
                result = new CommunicationDTO() { Error = new ErrorEntity() { Message = err.Code + ": " + err.Text } };
                return result;
            }
            // Every server call carries these headers: a fixed API version, the authority, this
            // machine's identifier and the Release value from the authority file.
            request.AddHeader("API", "0.5");
            request.AddHeader("Authority", authority);
            request.AddHeader("MachineIdentifier", MachineIdentifier ?? string.Empty);
            request.AddHeader("Release", release);


            var client = new RestClient(serverUri);
            
            client.Timeout = 20000;

            var response = client.Execute (request);
            if (response == null)
            {
                var err = ErrorCodes.Get("E6IE1QR");
                Log.Error(err);
                result = new CommunicationDTO() { Error = new ErrorEntity() { Message = err.Code + ": " + err.Text } };
                return result;
            }
            var jsSerializer = new JavaScriptSerializer();
            Exception ex = null;
            try
            {
                var r = jsSerializer.Deserialize<CommunicationDTO>(response.Content);
                result = r;
            }
            catch (ArgumentException e)
            {
                ex = e;
            }
            catch (InvalidOperationException e)
            {
                ex = e;
            }
            if (ex != null)
            {
                result = new CommunicationDTO() { Error = new ErrorEntity() { Message = ex.GetType() + ": " + ex.Message } };
            }

            return result;


        }


        /// <summary>
        /// The ActivationCode header is sent empty for RequestType.Activate and carries the code
        /// for other request types. MachineIdentifier is added later by ServerRequest.
        /// </summary>
        private CommunicationDTO RequestLicenseOnline(ILicenseRequestData requestData)
        {
            var request = new RestRequest("activationcodes/activate", Method.POST);
            
            request.AddHeader("ActivationCode",
                requestData.RequestType != RequestType.Activate ? requestData.ActivationCode ?? string.Empty : string.Empty);

            request.AddHeader("AccessToken", requestData.AccessToken ?? string.Empty);
            request.AddHeader("MachineName", requestData.MachineName ?? string.Empty);
           
            var result = ServerRequest(request);
            return result;

        }

        /// <summary>
        /// Uses the same ActivationCode rule as online activation, but as a GET on
        /// activationcodes/license and without a MachineName header.
        /// </summary>
        public CommunicationDTO RequestLicenseCheck(ILicenseRequestData requestData)
        {
            var request = new RestRequest("activationcodes/license", Method.GET);
            
            request.AddHeader("ActivationCode",
                requestData.RequestType != RequestType.Activate ? requestData.ActivationCode ?? string.Empty : string.Empty);

            request.AddHeader("AccessToken", requestData.AccessToken ?? string.Empty);
            
            var result = ServerRequest(request);
            return result;

        }


 


        /// <summary>
        /// Writes a text file made of a title line, one "Name=value" line per string property of
        /// the request object's runtime type (other property types are skipped, null values give
        /// "Name="), the MachineIdentifier line, and then the raw authority file. On success,
        /// Content is whether the file exists afterwards, typed as bool.
        /// </summary>
        private CommunicationDTO RequestLicenseOffline(ILicenseRequestData requestData, string fileName)
        {

            CommunicationDTO result = null;

            var header = _core.CompanyName + " " + _core.ApplicationName + " License Request File\r\n";

            var properties = requestData.GetType().GetProperties();
            foreach (var property in properties)
            {
                if (property.PropertyType != typeof(string))
                    continue;
                header += property.Name + "=";
                header += property.GetValue(requestData) + "\r\n";
            }
            header += "MachineIdentifier=" + MachineIdentifier + "\r\n";
            // A missing authority file aborts before anything is written.
            if (File.Exists( _core.Paths.AuthorityFile ))
            {
                header += FileHelper.ReadTextFromFile(_core.Paths.AuthorityFile);
            }
            else
            {
                var err = ErrorCodes.Get("E6HB05S");
                Log.Error(err);
                result = new CommunicationDTO() { Error = new ErrorEntity() { Message = err.Code + ": " + err.Text } };
                return result;


            }
            try
            {
                FileHelper.WriteAllText(fileName, header.ToString());
            }
            catch (UnexpectedException e)
            {
                // Only UnexpectedException is caught here; other write failures propagate to the
                // caller.
                Log.Exception(e);
                result = new CommunicationDTO() { Error = new ErrorEntity() { Message = e.GetType() + ": " + e.Message } };
                return result;

            }

            result = new CommunicationDTO { Content = File.Exists(fileName), ContentType = typeof(bool).AssemblyQualifiedName };
            return result;




        }

        

        /// <summary>
        /// Orders two fixed editions, sent as numbered header pairs: LicenseEdition1/LicenseAmount1
        /// for lite and LicenseEdition2/LicenseAmount2 for advanced. Null customer fields are sent
        /// as empty headers, and the marketing flag is sent as "1" or "0".
        /// </summary>
        public CommunicationDTO OrderLicense(ILicenseRequestData requestData, int liteLicenses, int advancedLicenses )
        {
            var request = new RestRequest("orders/create", Method.POST);
            request.AddHeader("LicenseEdition1", "lite");
            request.AddHeader("LicenseEdition2", "advanced");

            request.AddHeader("LicenseAmount1", liteLicenses.ToStringInvariant());
            request.AddHeader("LicenseAmount2", advancedLicenses.ToStringInvariant());

            request.AddHeader("City", requestData.City ?? string.Empty);
            request.AddHeader("Company", requestData.Company ?? string.Empty);
            request.AddHeader("JobTitle", requestData.JobTitle ?? string.Empty);
            request.AddHeader("Country", requestData.Country ?? string.Empty);

            request.AddHeader("Email", requestData.Email ?? string.Empty);
            request.AddHeader("Firstname", requestData.Firstname ?? string.Empty);
            request.AddHeader("Phone", requestData.Phone ?? string.Empty);
            request.AddHeader("StreetAddress", requestData.StreetAddress ?? string.Empty);
            request.AddHeader("Surname", requestData.Surname ?? string.Empty);
            request.AddHeader("Zip", requestData.Zip ?? string.Empty);
            request.AddHeader("VatId", requestData.VatId ?? string.Empty);
            request.AddHeader("MarketingAccepted", requestData.MarketingAccepted ? "1" : "0");

            var result = ServerRequest(request);
            return result;

        }

        /// <summary>
        /// Parses "key=value" lines and splits each at the first '=', so "LicenseServer=x?a=b"
        /// keeps "x?a=b" as its value. Lines without '=' and empty lines are skipped. Returns null,
        /// after logging, when the file is missing. A duplicate key makes Dictionary.Add throw
        /// ArgumentException, which this catch does not handle.
        /// </summary>
        public Dictionary<string,string> GetAuthorityData()
        {
            if (!File.Exists(_core.Paths.AuthorityFile))
            {
                Log.Error(ErrorCodes.Get("E6HB05S"));
                return null;
            }
            var authorityDataClear = new Dictionary<string, string>();
            try
            {
                

                var lines = FileHelper.ReadTextFromFile(_core.Paths.AuthorityFile).Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    if (line.Contains("="))
                        authorityDataClear.Add(line.Substring(0, line.IndexOf('=')), line.Substring ( line.IndexOf('=') + 1));
                }
            }
            catch (UnexpectedException e)
            {
                Log.Exception(e);
            }
            return authorityDataClear;

        }

        /// <summary>
        /// Checks fields in a fixed order and throws ExpectedException naming the first empty one.
        /// The password must be at least 6 characters long. JobTitle is not required.
        /// </summary>
        private void CheckRequestDataRegisterUser(ILicenseRequestData requestData)
        {
            if (string.IsNullOrEmpty(requestData.City))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("City"));
            if (string.IsNullOrEmpty(requestData.Country))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("Country"));
            if (string.IsNullOrEmpty(requestData.Email))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("E-Mail"));
            if (string.IsNullOrEmpty(requestData.Firstname))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("First Name"));
            if (string.IsNullOrEmpty(requestData.Company))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("Company"));
            if (string.IsNullOrEmpty(requestData.StreetAddress))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("Street Address"));
            if (string.IsNullOrEmpty(requestData.Surname))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("Surname"));
            if (string.IsNullOrEmpty(requestData.Phone))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("Phone"));
            if (string.IsNullOrEmpty(requestData.Zip))
                throw new ExpectedException("Please enter a value: {0}".FormatInvariant("Zip Code"));
            if (string.IsNullOrEmpty(requestData.Password) || requestData.Password.Length < 6)
                throw new ExpectedException("Please enter a value: {0} (minimum length 6)".FormatInvariant("Password"));
            
        }


        public CommunicationDTO RequestCreateUser(ILicenseRequestData requestData)
        {

            // Validation runs before any request is built, so incomplete data never reaches the
            // server.
            CheckRequestDataRegisterUser(requestData);

            var request = new RestRequest("users/register", Method.POST);


            request.AddHeader("City", requestData.City ?? string.Empty);
            request.AddHeader("Company", requestData.Company ?? string.Empty);
            request.AddHeader("Country", requestData.Country ?? string.Empty);
            request.AddHeader("Email", requestData.Email ?? string.Empty);
            request.AddHeader("Firstname", requestData.Firstname ?? string.Empty);
            request.AddHeader("JobTitle", requestData.JobTitle ?? string.Empty);
            request.AddHeader("Phone", requestData.Phone ?? string.Empty);
            request.AddHeader("StreetAddress", requestData.StreetAddress ?? string.Empty);
            request.AddHeader("Surname", requestData.Surname ?? string.Empty);
            request.AddHeader("Zip", requestData.Zip ?? string.Empty);
            request.AddHeader("MarketingAccepted", requestData.MarketingAccepted ? "1" : "0");

            // A fresh salt for each registration, sent alongside the salted password hash so both
            // reach the server together.
            var salt = LicenseSecurityHelper.CreateStrongSalt();
             
            request.AddHeader("Salt", salt ?? string.Empty);
            var encryptedPassword = LicenseSecurityHelper.SaltPassword(requestData.Password, salt);

            request.AddHeader("Password", encryptedPassword?? string.Empty);

            var result = ServerRequest(request);
            return result;

        }


        public CommunicationDTO RequestNewPassword(ILicenseRequestData requestData)
        {
           var request = new RestRequest("users/requestpass", Method.POST);
            request.AddHeader("Email", requestData.Email ?? string.Empty);
            var result = ServerRequest(request);
            return result;

        }


        /// <summary>
        /// The salt is expected to be the one this account registered with, as fetched by
        /// RequestSalt. The password is salted with it and then salted again with a new random
        /// cumin, which is sent in its own header, so the sent value differs on every call.
        /// </summary>
        public CommunicationDTO RequestLoginUser(ILicenseRequestData requestData, string salt)
        {
            var request = new RestRequest("users/authenticate", Method.POST);
            request.AddHeader("Email", requestData.Email ?? string.Empty);
            string cumin;
            var encryptedPassword = LicenseSecurityHelper.SaltAndCuminPassword(requestData.Password, salt, out cumin);
            request.AddHeader("Password", encryptedPassword ?? string.Empty);
            request.AddHeader("Cumin", cumin ?? string.Empty);
            var result = ServerRequest(request);
            return result;

        }

        public CommunicationDTO RequestSalt(ILicenseRequestData requestData)
        {
            var request = new RestRequest("users/salt", Method.GET);

           
            request.AddHeader("Email", requestData.Email ?? string.Empty);
            var result = ServerRequest(request);
            return result;
        }


        /// <summary>
        /// The code must be exactly 12 non-blank characters. Its last 11 characters must equal an
        /// 11-character slice of the uppercased SHA-256 hex of the first character,
        /// MachineIdentifier and a fixed suffix. A first character of 'A' selects the advanced
        /// edition; any other character selects lite. Success only updates in-memory state: no file
        /// is written, and the expiration is set 3000 days from now.
        /// </summary>
        public bool ApplySimpleLicense(string code)
        {
            if ( string.IsNullOrWhiteSpace(code) || code.Length != 12 )
            {
                LicenseState = LicenseState.Invalid;
                return false;
            }

            var sha256 = GetSha256(code[0] + MachineIdentifier + @"z36Cb").Substring(3, 11).ToUpperInvariant ();

            if ( sha256 != code.Substring(1) )
            {
                LicenseState = LicenseState.Invalid;
                return false;
            }
                
            LicenseCategory = LicenseCategory.Standard;
            LicenseFileExists = true;
            Attributes.Clear();
            Attributes.Add(new KeyValuePair<string, string>("Edition", code[0] == 'A' ? "advanced" : "lite"));
            Attributes.Add(new KeyValuePair<string, string>("License Version", "2.0"));
            ExpirationDate = DateTime.Now + new TimeSpan(3000,0,0,0,0);
            // Fixed licensee name for codes applied this way.
            Licensee = "TALTEREX Licensee";
            Identifier = code;
            LicenseState = LicenseState.Valid;
            return true;
        }


        /// <summary>
        /// Hashes the UTF-8 bytes of the value and writes each of the 32 bytes as two lowercase hex
        /// digits, giving 64 characters. ApplySimpleLicense uppercases its slice before comparing.
        /// </summary>
        public string GetSha256(string value)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(value));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

    }

    /// <summary>
    /// Password hashing for the user endpoints. HashPassword applies GetSHA512Hash five times in a
    /// row. SaltPassword hashes the password, appends the salt, and hashes again. Salts are SHA-512
    /// hashes of new GUID strings.
    /// </summary>
    static class LicenseSecurityHelper
    {


        public static string HashPassword(this string password)
        {
            var hashedPassword = password;
            // Changing the round count changes every result, so values derived earlier would stop
            // matching.
            for (int i = 0; i < 5; i++)
            {
                hashedPassword = hashedPassword.GetSHA512Hash();
            }
            return hashedPassword;
        }


        public static string SaltPassword(this string originalPassword, string salt)
        {

            return (originalPassword.HashPassword() + salt).HashPassword();

        }

        public static string SaltAndCuminPassword(this string originalPassword, string salt, out string cumin)
        {
            // A new cumin on each call; the caller must send it along with the result.
            cumin = CreateStrongSalt();
            var encryptedPassword = originalPassword.SaltPassword(salt).SaltPassword(cumin);

            return encryptedPassword;
            
        }

        public static string CreateStrongSalt()
        {
            return Guid.NewGuid().ToString().GetSHA512Hash();
        }

    }
}
