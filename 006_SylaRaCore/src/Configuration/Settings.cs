#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Extensions;
using SylaRa.Core.Helper;
using SylaRa.Core.Logging;

#endregion

#region Code

namespace SylaRa.Core.Configuration
{
    /// <summary>
    /// Settings
    /// </summary>
    public class Settings
    {
        #region Constants
        #endregion
        #region Member Vars
        private readonly string _applicationName;
        private readonly string _companyName;
        private readonly Dictionary<SettingsScope, string> _files;
        private readonly ICollection<SettingsItem> _items;
        private readonly Dictionary<SettingsScope, bool> _permissions;
        private bool _initialized;
        private bool _modified;
        private bool _portableMode;
        private string _settingsPath;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class.
        /// </summary>
        /// <param name="settingsPath">The settingsPath.</param>
        /// <param name="portableMode">if set to <c>true</c> [portableMode].</param>
        public Settings(string settingsPath, bool portableMode)
            : this(settingsPath, portableMode, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class.
        /// </summary>
        /// <param name="settingsPath">The settingsPath.</param>
        /// <param name="portableMode">if set to <c>true</c> [portableMode].</param>
        /// <param name="companyName">Name of the company.</param>
        /// <param name="applicationName">Name of the application.</param>
        public Settings(string settingsPath, bool portableMode, string companyName, string applicationName)
        {
            // A null or empty name falls back to the assembly's Title or Company. Outside portable
            // mode these names become folder names in the Machine and User paths.
            _applicationName = string.IsNullOrEmpty(applicationName) ? Extensions.Helper.AsmData.Title : applicationName;
            _companyName = string.IsNullOrEmpty(companyName) ? Extensions.Helper.AsmData.Company : companyName;
            // Every scope starts with no write permission and a null file path. InitFolders later
            // fills in whichever scopes it can.
            _permissions = new Dictionary<SettingsScope, bool>
                {
                    {SettingsScope.Application, false},
                    {SettingsScope.Machine, false},
                    {SettingsScope.User, false}
                };
            _files = new Dictionary<SettingsScope, string>
                {
                    {SettingsScope.Application, null},
                    {SettingsScope.Machine, null},
                    {SettingsScope.User, null}
                };
            _items = new Collection<SettingsItem>();

            // Initialize must run before LoadSettings, because LoadSettings reads the file paths
            // that Initialize fills in.
            Initialize(settingsPath, portableMode);
            LoadSettings();
        }
        #endregion
        #region Operators
        #endregion
        #region Public (Static) Methods



        /// <summary>
        /// Determines whether the specified scope has permission.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <returns>
        ///   <c>true</c> if the specified scope has permission; otherwise, <c>false</c>.
        /// </returns>
        public bool HasPermission(SettingsScope scope)
        {
            // ContainsKey makes a cast enum value outside the three known scopes return false
            // instead of throwing.
            return _permissions.ContainsKey(scope) && _permissions[scope];
        }

        /// <summary>
        /// Gets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public SettingsItem Get(string name, SettingsScope scope)
        {
            // Name is matched case-sensitively, and a null name matches nothing. Set and
            // LoadSettings keep at most one item per name and scope, so the first match is the
            // only one.
            return _items.FirstOrDefault(item => item.Name.Equals(name) && item.Scope.Equals(scope));
        }

        /// <summary>
        /// Gets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public string GetString(string name, SettingsScope scope)
        {
            SettingsItem item = Get(name, scope);
            // The stored type must match exactly. For example, an int stored under a name reads
            // back as long.MinValue through GetLong.
            if (item == null || !(item.Value is string))
            {
                return null;
            }
            return (string)item.Value;
        }

        /// <summary>
        /// Gets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public int GetInteger(string name, SettingsScope scope)
        {
            SettingsItem item = Get(name, scope);
            if (item == null || !(item.Value is int))
            {
                // A stored int.MinValue cannot be told apart from a missing or mistyped value.
                return int.MinValue;
            }
            return (int)item.Value;
        }

        /// <summary>
        /// Gets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
        /// <returns></returns>
        public bool GetBoolean(string name, SettingsScope scope, bool defaultValue = false)
        {
            SettingsItem item = Get(name, scope);
            if (item == null || !(item.Value is bool))
            {
                // bool has no spare value to act as a sentinel, so the caller supplies the result
                // for a missing or mistyped value.
                return defaultValue;
            }
            return (bool)item.Value;
        }

        /// <summary>
        /// Gets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public long GetLong(string name, SettingsScope scope)
        {
            SettingsItem item = Get(name, scope);
            if (item == null || !(item.Value is long))
            {
                return long.MinValue;
            }
            return (long)item.Value;
        }

        /// <summary>
        /// Gets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public double GetDouble(string name, SettingsScope scope)
        {
            SettingsItem item = Get(name, scope);
            if (item == null || !(item.Value is double))
            {
                // NaN never equals itself, so callers must test for it with double.IsNaN rather
                // than ==.
                return double.NaN;
            }
            return (double)item.Value;
        }

        /// <summary>
        /// Sets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public bool SetString(string name, string value, SettingsScope scope)
        {
            return Set(name, value, scope);
        }

        /// <summary>
        /// Sets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public bool SetInteger(string name, int value, SettingsScope scope)
        {
            return Set(name, value, scope);
        }

        /// <summary>
        /// Sets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public bool SetBoolean(string name, bool value, SettingsScope scope)
        {
            return Set(name, value, scope);
        }

        /// <summary>
        /// Sets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public bool SetLong(string name, long value, SettingsScope scope)
        {
            return Set(name, value, scope);
        }

        /// <summary>
        /// Sets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public bool SetDouble(string name, double value, SettingsScope scope)
        {
            return Set(name, value, scope);
        }

        /// <summary>
        /// Saves all settings
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        public void SaveSettings(bool force = false)
        {
            // With force, every permitted scope is written even if Set was never called. Each
            // per-scope save skips scopes without permission.
            if (_modified || force)
            {
                SaveSettings(SettingsScope.Application);
                SaveSettings(SettingsScope.Machine);
                SaveSettings(SettingsScope.User);
            }
        }

        /// <summary>
        /// Sets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="scope">The scope.</param>
        /// <returns></returns>
        public bool Set(string name, object value, SettingsScope scope)
        {
            // Set needs the file paths and permissions that Initialize fixes.
            if (!_initialized)
            {
                Log.ExceptionPrevent("Tried to save settings but settings are not initialized.");
                return false;
            }

            // Without permission the value is not kept in memory either, so Get still returns the
            // earlier value.
            if (!HasPermission(scope))
            {
                return false;
            }

            SettingsItem item = Get(name, scope);

            // An existing item is updated in place and a new one is appended. The value's type is
            // not checked, so a later typed getter for a different type returns its sentinel.
            if (item == null)
            {
                item = new SettingsItem { Name = name, Scope = scope, Value = value };
                _items.Add(item);
            }
            else
            {
                item.Value = value;
            }

            // A single flag covers all scopes, so the next save rewrites every permitted file, not
            // only the changed one.
            _modified = true;
            
            return true;
        }
        #endregion

        #region Private (Static) Methods

        /// <summary>
        /// Initializes the class
        /// </summary>
        /// <param name="settingsPath">The settingsPath.</param>
        /// <param name="portableMode">if set to <c>true</c> [portableMode].</param>
        private bool Initialize(string settingsPath, bool portableMode)
        {
            if (_initialized)
            {
                Log.ExceptionPrevent("Tried to reinitialize settings.");
                return false;
            }

            _settingsPath = settingsPath;

            _portableMode = portableMode;

            InitFolders();

            _initialized = true;
            return true;
        }

        /// <summary>
        /// Initializes the folders.
        /// </summary>
        private void InitFolders()
        {
            if (_portableMode)
            {
                InitPortableFolder();
                return;
            }
            InitRegularFolders();
        }

        /// <summary>
        /// Initializes the regular folders.
        /// </summary>
        private void InitRegularFolders()
        {

            _files[SettingsScope.Application] = Path.Combine(_settingsPath,
                                                             "app.config");

            _files[SettingsScope.Machine] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                              _companyName, _applicationName, "machine.config");

            _files[SettingsScope.User] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                          _companyName, _applicationName, "user.config");


            // An existing or newly created folder counts as writable without its ACL being read.
            // The ACL check runs only when the folder is still missing, and for a missing folder
            // it returns false.
            _permissions[SettingsScope.Application] = CreateDirectory(_files[SettingsScope.Application], true) ||
                                                      HasFolderWritePermission(_files[SettingsScope.Application], true);
            _permissions[SettingsScope.Machine] = CreateDirectory(_files[SettingsScope.Machine], true) ||
                                                  HasFolderWritePermission(_files[SettingsScope.Machine], true);
            _permissions[SettingsScope.User] = CreateDirectory(_files[SettingsScope.User], true) ||
                                               HasFolderWritePermission(_files[SettingsScope.User], true);
        }

        /// <summary>
        /// Initializes the portable folder.
        /// </summary>
        private void InitPortableFolder()
        {
            _files[SettingsScope.Application] = Path.Combine(_settingsPath,
                                                             "app.config");

            // On a computer named PC1 with user user1, these give PC1.config and PC1-user1.config.
            // Several computers and users can then share one portable folder.
            _files[SettingsScope.Machine] =
                Path.Combine(_settingsPath, "{0}.config".FormatSafe(Environment.MachineName));
            _files[SettingsScope.User] =
                Path.Combine(_settingsPath, "{0}-{1}.config".FormatSafe(Environment.MachineName, Environment.UserName));

            // In portable mode the folder must both exist and grant Modify to the built-in Users
            // group. All three scopes are then granted together, or none are.
            bool portablePermission = CreateDirectory(_settingsPath, false);
            if (!portablePermission)
            {
                return;
            }

            // Check folder permission
            if (!HasFolderWritePermission(_settingsPath,false))
            {
                return;
            }
            
            // Has all permission
            _permissions[SettingsScope.Application] = true;
            _permissions[SettingsScope.Machine] = true;
            _permissions[SettingsScope.User] = true;
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        private void LoadSettings()
        {
            // An item already in memory is never replaced by a later file.
            LoadSettings(SettingsScope.Application);
            LoadSettings(SettingsScope.Machine);
            LoadSettings(SettingsScope.User);
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        /// <param name="scope">The scope.</param>
        private void LoadSettings(SettingsScope scope)
        {
            string path = _files[scope];

            // File.Exists returns false for a null path as well. A missing file just leaves the
            // scope empty.
            if (!File.Exists(path))
            {
                return;
            }

            Collection<SettingsItem> settings;

            // Read failures are logged and the scope stays empty. Exception types not caught there
            // propagate out of the constructor.
            if (!GetItemsFromFile(path, out settings))
            {
                return;
            }

            foreach (SettingsItem stt in settings)
            {
                // The lookup uses the Scope stored in each item, not the scope of the file it came
                // from.
                SettingsItem itm = Get(stt.Name, stt.Scope);

                if (itm != null) // Already loaded -> skip
                {
                    continue;
                }
                _items.Add(stt);
            }
        }

        /// <summary>
        /// Gets the items from file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        private static bool GetItemsFromFile(string filename, out Collection<SettingsItem> items)
        {
            // Each caught exception is only recorded here, so logging and the false result happen
            // in one place.
            Exception occuredException = null;
            items = null;
            try
            {
                string data = File.ReadAllText(filename);

                items = DataContractSerialization.DeserializeFromXml<Collection<SettingsItem>>(data);
            }
            catch (CoreException exception)
            {
                occuredException = exception;
            }
            catch (ArgumentException exception)
            {
                occuredException = exception;
            }
            catch (IOException exception)
            {
                occuredException = exception;
            }
            catch (UnauthorizedAccessException exception)
            {
                occuredException = exception;
            }
            catch (NotSupportedException exception)
            {
                occuredException = exception;
            }
            catch (System.Security.SecurityException exception)
            {
                occuredException = exception;
            }
            if (occuredException != null)
            {
                Log.Exception(occuredException);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <param name="scope">The scope.</param>
        private void SaveSettings(SettingsScope scope)
        {
            // Scopes without permission are skipped silently, and nothing tells the caller.
            if (!HasPermission(scope))
            {
                return;
            }

            string path = _files[scope];
            var items = new Collection<SettingsItem>();
            // Only this scope's items are written. The file is replaced as a whole, so it always
            // mirrors memory for that scope.
            foreach (SettingsItem itm in _items.Where(itm => itm.Scope.Equals(scope)))
            {
                items.Add(itm);
            }

            try
            {
                string data = DataContractSerialization.SerializeToXml(items);
                // A failed write is only logged, and the caller gets no sign of it.
                File.WriteAllText(path, data);
            }
            catch (CoreException exception)
            {
                Log.Exception(exception);
            }
            catch (ArgumentException exception)
            {
                Log.Exception(exception);
            }
            catch (IOException exception)
            {
                Log.Exception(exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                Log.Exception(exception);
            }
            catch (NotSupportedException exception)
            {
                Log.Exception(exception);
            }
            catch (System.Security.SecurityException exception)
            {
                Log.Exception(exception);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks and creates folder if not exist.
        /// </summary>
        /// <param name="path">The destDir.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        /// <returns></returns>
        private static bool CreateDirectory(string path, bool isFile)
        {
            // For a file path, the file name is dropped. GetDirectoryName returns null for a root
            // or null path, which the next check rejects.
            string dirPath = isFile ? Path.GetDirectoryName(path) : path;

            if (string.IsNullOrEmpty(dirPath))
            {
                Log.ExceptionPrevent("Path was null or empty");
                return false;
            }

            if (Directory.Exists(dirPath))
            {
                return true;
            }

            try
            {
                // Creation errors are swallowed, and the result rests only on whether the folder
                // exists afterwards.
                Directory.CreateDirectory(dirPath);
            }
            catch (ArgumentException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (NotSupportedException)
            {
            }
            return Directory.Exists(dirPath);
        }

        /// <summary>
        /// Checks the create folder permission writes.
        /// </summary>
        /// <param name="destDir">The destDir.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        /// <returns></returns>
        private static bool HasFolderWritePermission(string destDir, bool isFile)
        {
            string dirPath = isFile ? Path.GetDirectoryName(destDir) : destDir;

            if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
            {
                return false;
            }
            try
            {
                // Any failure while reading the ACL counts as no permission.
                return CheckFolderPermission(dirPath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the folder permission.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns></returns>
        private static bool CheckFolderPermission(string directory)
        {
            DirectorySecurity ds = Directory.GetAccessControl(directory);
            // Only rules for the built-in Users group are considered. Rules for the current
            // account or other groups are ignored.
            var identity = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

            // Explicit and inherited rules are both included, and each is expressed as a
            // SecurityIdentifier so it can be compared with identity.
            AuthorizationRuleCollection rules = ds.GetAccessRules(true, true, typeof(SecurityIdentifier));
            foreach (AuthorizationRule rule in rules)
            {
                // IdentityReference overloads != to compare values, so this compares SIDs, not
                // object references.
                if (rule.IdentityReference != identity)
                {
                    continue;
                }
                var accessRule = (FileSystemAccessRule)rule;
                // Every Modify bit must be present, which FullControl also satisfies. Deny rules
                // are not weighed against a matching Allow.
                if (accessRule.AccessControlType == AccessControlType.Allow &&
                    (accessRule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}

#endregion
