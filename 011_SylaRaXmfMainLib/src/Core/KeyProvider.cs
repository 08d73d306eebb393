/*
 * Looks up an encrypted string in the embedded Keys resource table and decrypts it with a password
 * derived from an authority and a product identifier. GetSignature maps hyphens in the name to
 * underscores, reads the entry through Keys.ResourceManager, and hands the text to
 * SimpleEncryption with a password built by GenerateKeyPassword from the fixed salt "public". A
 * missing entry, or one of the caught resource or decryption errors, is logged as a warning and
 * yields null, so callers must handle a null signature. Keys is a strongly typed resource accessor
 * whose ResourceManager is created on first use and then reused.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Resources;
using SylaRa.Core.Logging;
using SylaRa.Core.Encryption;
using SylaRa.Core.Extensions;
using System.Diagnostics;
using System.Reflection;

namespace SylaRa.Xmf.MainLib.Core
{
	internal static class KeyProvider
	{
		/// <summary>
		/// Get Signature for given authority and product
		/// </summary>
		/// <param name="name">name is authority,productname,publickey appended with _ e.g.: sylara_jalsavo_full_publickey</param>
		public static string GetSignature(string name, string authority, string productIdentifier)
		{
			// Only the four exception types below are caught; any other, including a null name
			// failing at Replace, reaches the caller.
			try
			{
				// Resource names cannot hold hyphens, so a name such as "sylara-jalsavo" is
				// looked up as "sylara_jalsavo".
				var key = Keys.ResourceManager.GetString(name.Replace("-", "_"));

				// GetString returns null for an absent entry, so a missing or empty key is logged
				// and returns null before any decryption is tried.
				if (string.IsNullOrEmpty(key))
				{
					Log.Warning(ErrorCodes.Get("E62500U"));
					return null;
				}

				// The password depends only on authority, productIdentifier and the fixed salt
				// "public", so the same pair always produces the same password.
				var decyryptedKey = SimpleEncryption.SimpleDecryptWithPassword(key, GenerateKeyPassword(authority, productIdentifier, "public"));

				return decyryptedKey;
			}
			catch (ArgumentException ex)
			{
				Log.Warning(ErrorCodes.Get("E624ZKF"), ex.GetType(), ex.Message);
			}
			catch (InvalidOperationException ex)
			{
				Log.Warning(ErrorCodes.Get("E624ZKF"), ex.GetType(), ex.Message);
			}
			catch (MissingManifestResourceException ex)
			{
				Log.Warning(ErrorCodes.Get("E624ZKF"), ex.GetType(), ex.Message);
			}
			catch (MissingSatelliteAssemblyException ex)
			{
				Log.Warning(ErrorCodes.Get("E624ZKF"), ex.GetType(), ex.Message);
			}


			return null;
		}

		private static string GenerateKeyPassword(string authority, string productName, string salt)
		{
			// For authority "a" and product "p" this gives "+#*a*#++#*p*#++#*public*#+", which
			// GetSHA512Hash is then applied to twice.
			string passwordPrePattern =
				$"+#*{authority}*#++#*{productName}*#++#*{salt}*#+";

			string keyPassword = passwordPrePattern.GetSHA512Hash().GetSHA512Hash();

			return keyPassword;
		}
	}

	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode()]
	// ReSharper disable once InconsistentNaming
	internal class Keys
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Keys()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					// The base name must match the embedded resource's full name, otherwise
					// lookups throw MissingManifestResourceException.
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SylaRa.Xmf.MainLib.Core.Keys", typeof(Keys).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		/// When null, lookups fall back to the current UI culture; GetSignature passes no culture,
		/// so it ignores this value.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string LicenseKey_sylara
		{
			get
			{
				return ResourceManager.GetString("LicenseKey_sylara", resourceCulture);
			}
		}

		internal static string LicenseKey_sylara_jalsavo
		{
			get
			{
				return ResourceManager.GetString("LicenseKey_sylara_jalsavo", resourceCulture);
			}
		}

		internal static string LicenseKey_dortania
		{
			get
			{
				return ResourceManager.GetString("LicenseKey_dortania", resourceCulture);
			}
		}
	}
}
