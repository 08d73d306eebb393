/*
 * Tracks whether the user accepted the legal terms, bound to the exact set of legal texts found at
 * run time. LoadResourceInformation collects every static property whose name starts with Info on
 * types whose names start with Legal, across all loaded assemblies, and hashes them into
 * ResourceInformationHash. IsLegalAccepted is true only when the user settings hold a positive
 * accept time and a stored hash equal to the current one, so any changed, added or removed text
 * calls for a new acceptance. AcceptTerms and RejectTerms write both settings and update the
 * cached answer.
 */
namespace SylaRa.Core.Models.SpecificModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using SylaRa.Core.ApplicationFrame;
    using SylaRa.Core.Configuration;
    using SylaRa.Core.Extensions;
    using SylaRa.Core.Logging;

    public class LegalTermsModel : NotifyBaseModel
    {
        #region fields

        /// <summary>
        /// Cached answer; null means not yet decided. Each hash calculation resets it.
        /// </summary>
        private bool? _isLegalAccepted;
        
        private DateTime _legalAcceptDate;

        #endregion

        #region constructors and destructors

        public LegalTermsModel(ApplicationCore core) : base(null)
        {
            this.Core = core;
            ResourceInformation = new Dictionary<string, string>();
        }

        #endregion

        #region properties

        public Dictionary<string, string> ResourceInformation
        {
            get;
            private set;
        }

        public string ResourceInformationHash { get; private set; }

        public DateTime LegalAcceptDate
        {
            get
            {
                return _legalAcceptDate;
            }
            private set
            {
                if (value == _legalAcceptDate)
                {
                    return;
                }

                _legalAcceptDate = value;
                OnPropertyChanged("LegalAcceptDate");
            }
        }

        public bool IsLegalAccepted
        {
            get
            {
                if (_isLegalAccepted.HasValue)
                {
                    return _isLegalAccepted.Value;
                }

                // Stored value is DateTime ticks; clamping makes a negative value read as zero.
                long savedDate = Math.Max(0, Core.Settings.GetLong("LegalAccepted", SettingsScope.User));

                LegalAcceptDate = new DateTime(savedDate);

                // A zero time means not accepted; this result is not cached, so the settings are
                // read again on the next call.
                if (savedDate <= 0)
                {
                    return false;
                }

                string savedHash = Core.Settings.GetString("LegalHash", SettingsScope.User);
                // Example: terms accepted with texts InfoA and InfoB, then a newly loaded assembly
                // adds InfoC; the hash changes and the answer becomes false.
                _isLegalAccepted = savedHash == ResourceInformationHash;
                return _isLegalAccepted.Value;
            }
        }

        #endregion

        #region methods

        public override void Destroy(DestroyReason reason, string details)
        {
        }

        /// <summary>
        /// Stores the hash of the texts loaded now, so the acceptance covers exactly these texts.
        /// </summary>
        public void AcceptTerms()
        {
            Core.Settings.SetLong("LegalAccepted", DateTime.Now.Ticks, SettingsScope.User);
            Core.Settings.SetString("LegalHash", ResourceInformationHash, SettingsScope.User);
            _isLegalAccepted = true;
            LegalAcceptDate = DateTime.Now;
            OnPropertyChanged("IsLegalAccepted");
        }

        /// <summary>
        /// Zero ticks make IsLegalAccepted false at the time check; LegalAcceptDate keeps its old
        /// value.
        /// </summary>
        public void RejectTerms()
        {
            Core.Settings.SetLong("LegalAccepted", 0, SettingsScope.User);
            Core.Settings.SetString("LegalHash", null, SettingsScope.User);
            _isLegalAccepted = false;
            OnPropertyChanged("IsLegalAccepted");
        }

        /// <summary>
        /// Concatenates key then value for each entry in dictionary order, e.g. {InfoA: x, InfoB:
        /// y} gives InfoAxInfoBy, and hashes that text with GetMd5Hash.
        /// </summary>
        private void CalculateHashFromResourceInformation()
        {
            var builder = new StringBuilder();

            foreach (var kvp in ResourceInformation)
            {
                builder.Append(kvp.Key);
                builder.Append(kvp.Value);
            }

            ResourceInformationHash = builder.ToString().GetMd5Hash();
            // Drops the cached answer so the next IsLegalAccepted compares against the new hash.
            _isLegalAccepted = null;
        }

        /// <summary>
        /// A failure in one assembly skips only that assembly; an AppDomainUnloadedException ends
        /// the scan, but the texts found so far are still sorted and hashed.
        /// </summary>
        public void LoadResourceInformation()
        {
            ClearResourceInformation();

            try
            {
                foreach (
                    var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    LoadResourceInformationFromAssembly(assembly);
                }
            }
            catch (AppDomainUnloadedException ex)
            {
                Log.Exception(ex);
            }

            // Sorting by key makes the concatenated text, and so the hash, follow the property
            // names rather than the assembly load order.
            ResourceInformation =
                ResourceInformation.OrderBy(kvp => kvp.Key)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            CalculateHashFromResourceInformation();
        }

        public void ClearResourceInformation()
        {
            ResourceInformation.Clear();
        }

        private void LoadResourceInformationFromAssembly(Assembly assembly)
        {
            try
            {
                Type[] types = assembly.GetTypes();
                // Types in Properties such as Legal, with InfoRestSharp and InfoRhinoLicensing,
                // match both name filters.
                foreach (Type type in types.Where(t => t.Name.StartsWithOrdinal("Legal")))
                {
                    // try to get all static string properties whose name start with "Info"
                    PropertyInfo[] properties = type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    foreach (PropertyInfo propertyInfo in properties.Where(prop => prop.Name.StartsWithOrdinal("Info")))
                    {
                        // GetValue(null) reads static properties; one that returns null is skipped.
                        string propertyString = propertyInfo.GetValue(null)?.ToString();

                        // Keys are only property names, so when two types define the same Info
                        // name, the first one read is kept.
                        if (propertyString != null && !ResourceInformation.ContainsKey(propertyInfo.Name))
                        {
                            ResourceInformation.Add(propertyInfo.Name, propertyString);
                        }
                    }
                }
            }
            catch (ArgumentException ex)
            {
                Log.Exception(ex);
            }
            catch (AppDomainUnloadedException ex)
            {
                Log.Exception(ex);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // A ReflectionTypeLoadException from GetTypes drops the whole assembly, not just
                // the types that failed to load.
                Log.Exception(ex);
            }
        }

        #endregion
    }
}
