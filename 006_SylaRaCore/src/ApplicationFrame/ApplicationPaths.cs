/*
 * Builds the folder and file locations the application uses from a company name, an application
 * name and the directory of the executing assembly. Machine-wide data sits under the common
 * application data folder and per-user data under the local one, each followed by company then
 * application name. The license files hang off the first and the temp folder off the second. The
 * assembly directory is resolved lazily and cached, and the authority, change-log, features and
 * configuration paths derive from it; only LogoImage raises a change notification.
 */
using System;
using System.IO;
using System.Reflection;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;

namespace SylaRa.Core.ApplicationFrame
{
    public class ApplicationPaths : NotifyPropertyChanged
    {
        private readonly string _applicationName;
        private readonly string _companyName;
        private string _tempDirectory;
        private string _logoImage;
        private string _applicationPath;
        private string _configurationPath;
        private string _changeLogFileName;
        private string _featuresFileName;

        public ApplicationPaths(string companyName, string applicationName)
        {
            _companyName = companyName;
            _applicationName = applicationName;
            // Reading ApplicationPath here resolves and caches the assembly directory during
            // construction, so AuthorityFile is fixed for the object's lifetime.
            AuthorityFile = Path.Combine( ApplicationPath, "authority.dat");
        }

        public string MachineData
        {
            get
            {
                // Recomputed on every read; with company "C" and application "A" this is the
                // common data folder followed by C then A.
                var path = Path.Combine(
                    Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData),
                    _companyName, _applicationName);
                return path;
            }
        }

        public string LocalMachineData         {
            get
            {
                var path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    _companyName, _applicationName);
                return path;
            }
        }


        public string TempDirectory
        {
            // The ?? assignment stores the combined path on the first read, so later reads return
            // the cached value.
            get { return _tempDirectory ?? (_tempDirectory = Path.Combine(LocalMachineData, "Temp")); }
        }

        public string LicenseFile
        {
            get { return Path.Combine(MachineData, "license.xml"); }            
        }

        public string SimpleLicenseFile
        {
            get { return Path.Combine(MachineData, "license.code"); }
        }

        public string LogoImage
        {
            get { return _logoImage; }
            set
            {
                _logoImage = value;
                OnPropertyChanged("LogoImage");
            }
        }

        public string LogFileName {
            get; set;
        }


        public string ApplicationPath
        {
            get
            {
                // A null or empty cache means the directory is resolved again.
                if ( !string.IsNullOrEmpty( _applicationPath)) return _applicationPath;
                try {
                    // GetDirectoryName returns null for a root path, and the fallback turns that
                    // into the current directory ".".
                    _applicationPath =
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
                } catch ( ArgumentException exc) {
                    Log.Exception( exc);                    
                } catch ( IOException exc) {
                    Log.Exception( exc);
                } catch ( NotSupportedException exc ) {
                    Log.Exception( exc);
                }

                // After a caught exception the field keeps its earlier value, null on first use,
                // so the next read tries again.
                return _applicationPath;
            }
        }

        public string AuthorityFile { get; private set; }

        public string ChangeLogFileName {
            get {
                // Setting null or empty does not stick: the next read restores changelog.htm
                // beside the assembly.
                if ( !string.IsNullOrEmpty( _changeLogFileName)) return _changeLogFileName;
                return _changeLogFileName = Path.Combine(ApplicationPath, "changelog.htm");
            }
            set { _changeLogFileName = value; }
        }

        public string FeaturesFileName {
            get {
                if ( !string.IsNullOrEmpty( _featuresFileName)) return _featuresFileName;
                return _featuresFileName = Path.Combine(ApplicationPath, "features.htm");
            }
            set { _featuresFileName = value; }
        }

        public string ConfigurationPath
        {
            get
            {
                // If ApplicationPath is null, Path.Combine throws ArgumentNullException, which is
                // caught here as an ArgumentException, and null is returned.
                if ( !string.IsNullOrEmpty( _configurationPath)) return _configurationPath;
                try {
                    _configurationPath = Path.Combine(ApplicationPath, "Configuration");                        
                } catch ( ArgumentException exc) {
                    Log.Exception( exc);
                } catch ( IOException exc) {
                    Log.Exception( exc);
                }

                return _configurationPath;
            }
        }

    }
}
