/*
 * Decides whether this machine is licensed by hashing a machine fingerprint, company name and
 * activation password into a key and comparing it with the key stored in machine-scope settings.
 * Generate is static, so keys can be made for any fingerprint without an ApplicationCore.
 */
using System;
using System.Globalization;
using SylaRa.Core.ApplicationFrame;
using SylaRa.Core.Configuration;
using SylaRa.Core.Extensions;

namespace SylaRa.Core.Licensing
{
    internal class License
    {
        readonly ApplicationCore _core;
        public License(ApplicationCore core)
        {
            _core = core;
        }   

        public static string HardwareIdentifier
        {
            get
            {
                // Changing the machine name, OS bitness, system directory, processor count or user
                // domain changes this identifier, so a stored key stops matching.
                var serial = Environment.MachineName +
                             Environment.Is64BitOperatingSystem.ToString(CultureInfo.InvariantCulture) +
                             Environment.SystemDirectory + Environment.ProcessorCount + Environment.UserDomainName;
                var md52 = serial.GetMd5Hash().GetMd5Hash();
                return FormatHash(md52);
            }
        }

        public bool IsLicensed
        {
            get
            {
                var key = _core.Settings.GetString("LicenseKey", SettingsScope.Machine);
                var company = _core.Settings.GetString("LicenseCompany", SettingsScope.Machine);
                var password = _core.Settings.GetString("LicensePassword", SettingsScope.Machine);

                // The comparison is ordinal and case-sensitive, so the stored key must include the
                // hyphens that FormatHash adds.
                return key == Generate(HardwareIdentifier, company, password);
            }
        }

        public static string Generate(string hardwareId, string companyName, string activationPassword)
        {

            // The inputs and salt are joined with no separator and then hashed three times in a
            // chain.
            return FormatHash(
                (hardwareId + companyName + activationPassword + "<license-salt>")
                    .GetMd5Hash()
                    .GetMd5Hash()
                    .GetMd5Hash());
        }

        /// <summary>
        ///     Formats the hash string for better readability
        /// </summary>
        static string FormatHash(string hash)
        {
            // Inserting from the highest index down keeps each index relative to the unchanged
            // hash, giving four-character groups. A 32-character hash becomes 39 characters, and
            // input shorter than 28 characters makes Insert throw.
            var hashString = hash.Insert(28, "-");
            hashString = hashString.Insert(24, "-");
            hashString = hashString.Insert(20, "-");
            hashString = hashString.Insert(16, "-");
            hashString = hashString.Insert(12, "-");
            hashString = hashString.Insert(8, "-");
            hashString = hashString.Insert(4, "-");
            return hashString;
        }
    }
}
