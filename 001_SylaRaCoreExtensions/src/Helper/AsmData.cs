/*
 * Reads the entry assembly's title, company, informational version, version number and build time
 * once, and caches them in static fields. Every property getter calls ReadAssemblyInformation
 * first, so whichever property is read first fills all fields. When there is no entry assembly,
 * the executing assembly is used instead. The build time comes from the linker timestamp in the
 * file's PE header, and the listed I/O and access errors yield a default DateTime instead of an
 * exception.
 */
using System;
using System.IO;
using System.Reflection;

namespace SylaRa.Core.Extensions.Helper
{
    public static class AsmData
    {
        /// <summary>
        /// Set in a finally block, so a read that fails part-way is not retried and the unread
        /// fields keep their defaults.
        /// </summary>
        private static bool _dataRead;

        private static string _version;
        private static string _trimmedVersion;
        private static DateTime _buildDate;
        private static string _informationalVersion;

        private static string _title;
        private static string _company;
        public static string Version
        {
            get
            {
                ReadAssemblyInformation();
                return _version;
            }
        }
        public static string TrimmedVersion
        {
            get
            {
                ReadAssemblyInformation();
                return _trimmedVersion;
            }
        }
        /// <summary>
        /// Falls back to the numeric version when the informational version attribute is missing or
        /// blank.
        /// </summary>
        public static string InformationalVersion
        {
            get
            {
                ReadAssemblyInformation();
                return string.IsNullOrWhiteSpace(_informationalVersion) ?
                    _version :
                    _informationalVersion;
            }
        }
        public static string Title
        {
            get
            {
                ReadAssemblyInformation();
                return _title;
            }
        }
        public static string Company
        {
            get
            {
                ReadAssemblyInformation();
                return _company;
            }
        }
        public static DateTime BuildDate
        {
            get
            {
                ReadAssemblyInformation();
                return _buildDate;
            }
        }

        private static void ReadAssemblyInformation()
        {
            if (_dataRead)
            {
                return;
            }
            Assembly assembly =
                Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            try
            {
                //Read Custom Attribute.
                foreach (object attribute in assembly.GetCustomAttributes(true))
                {
                    AssemblyTitleAttribute titleAttribute =
                        attribute as AssemblyTitleAttribute;

                    AssemblyCompanyAttribute companyAttribute =
                        attribute as AssemblyCompanyAttribute;

                    AssemblyInformationalVersionAttribute
                        informationalVersionAttribute =
                        attribute as AssemblyInformationalVersionAttribute;

                    // Each attribute object is at most one of the three types, so the else chain
                    // drops no match; when an attribute type appears more than once, the last one
                    // seen wins.
                    if (titleAttribute != null)
                    {
                        _title = titleAttribute.Title;
                    }
                    else if (companyAttribute != null)
                    {
                        _company = companyAttribute.Company;
                    }
                    else if (informationalVersionAttribute != null)
                    {
                        _informationalVersion =
                            informationalVersionAttribute.InformationalVersion;
                    }
                }

                //Read Version.
                _version = assembly.GetName().Version.ToString();
                _trimmedVersion = _version.TrimEnd(".0");
                _trimmedVersion = _trimmedVersion.Contains(".") ?
                    _trimmedVersion :
                    _trimmedVersion + ".0";


                //Read build datetime.
                _buildDate = GetBuildDateTimeSafe(assembly);
            }
            catch (ArgumentNullException)
            {

            }
            finally
            {
                // Runs even after the caught ArgumentNullException, so fields not yet assigned
                // stay null or default for the life of the process.
                _dataRead = true;
            }
        }
        /// <summary>
        /// Adds InvalidOperationException to the errors the inner method catches; on any caught
        /// error it returns DateTime's default value, year 1.
        /// </summary>
        private static DateTime GetBuildDateTimeSafe(Assembly assembly)
        {
            try
            {
                return GetLinkerTimestamp(assembly);
            }
            catch (ArgumentException)
            {
            }
            catch (NotSupportedException)
            {
            }
            catch (IOException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (System.InvalidOperationException)
            {
            }

            return new DateTime();
        }
        private static DateTime GetLinkerTimestamp(Assembly assembly)
        {
            try
            {

                string filePath = assembly.Location;
                // Only the start of the file is read, so the DOS and PE headers must fall within
                // these 2048 bytes.
                byte[] buffer = new byte[2048];


                Stream stream = null;
                try
                {
                    stream = new FileStream(
                        filePath,
                        FileMode.Open,
                        FileAccess.Read);

                    stream.Read(buffer, 0, 2048);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }

                // Offset 60 of the DOS header holds the file offset of the PE header; skipping the
                // 4-byte signature, the 2-byte machine field and the 2-byte section count lands on
                // the TimeDateStamp, in seconds since the Unix epoch.
                int offset = BitConverter.ToInt32(buffer, 60);
                int signatureOffset = BitConverter.ToInt32(buffer, offset + 8);

                DateTime fromEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
                fromEpoch = fromEpoch.AddSeconds(signatureOffset);

                // The whole local offset is added, minutes included.
                fromEpoch = fromEpoch.Add(TimeZone.CurrentTimeZone.GetUtcOffset(fromEpoch));

                // The value is local wall-clock time with an unspecified DateTimeKind, not UTC.
                return fromEpoch;
            }
            catch (ArgumentException)
            {
            }
            catch (NotSupportedException)
            {
            }
            catch (IOException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }

            // Reached, for example, when Location is empty for an assembly loaded from memory,
            // which makes the FileStream constructor throw ArgumentException.
            return new DateTime();
        }
    }
}
