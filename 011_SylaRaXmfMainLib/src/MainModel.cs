/*
 * Acts as the top-level page model: it builds the home page entries, sends a measurement start to
 * device selection or a result page, and loads the license state that the rest of the application
 * reads through Core.License. License loading tries a plain-text license first. If that fails, it
 * falls back to a signed license file whose authority name selects a public key for the validator.
 * Initialization stores the first start time, starts system-check monitoring and turns the license
 * expiry into a home info text. Child models are created on first property access, and events from
 * other threads go through the WPF dispatcher before they touch pages or status lists.
 */
using SylaRa.Core;
using SylaRa.Core.Commands;
using SylaRa.Core.Configuration;
using SylaRa.Core.Extensions;
using SylaRa.Core.Licensing;
using SylaRa.Core.Localization;
using SylaRa.Core.Models;
using SylaRa.Xmf.MainLib.Configuration;
using SylaRa.Xmf.MainLib.Core;
using SylaRa.Xmf.MainLib.Environment;
using SylaRa.Xmf.MainLib.Import.Model;
using SylaRa.Xmf.MainLib.Licensing.Model;
using SylaRa.Xmf.MainLib.Localization;
using SylaRa.Xmf.MainLib.Measurement;
using SylaRa.Xmf.MainLib.Organization;
using Rhino.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AppCore = SylaRa.Core.ApplicationFrame.ApplicationCore;
using Logging = SylaRa.Core.Logging;

namespace SylaRa.Xmf.MainLib
{
	public class MainModel : PageMangerModel
	{
		#region Fields

		/// <summary>
		/// Set once, the first time the Home page becomes active, and never reset afterwards.
		/// </summary>
		private bool _isApplicationInitializationDone;
		/// <summary>
		/// Kept after LoadLicense so that ApplyLicenseInformation and CheckMachineIdentifier can
		/// read from it, and so its LicenseInvalidated subscription stays alive.
		/// </summary>
		private LicenseValidator _licenseValidator;
		/// <summary>
		/// Shared by the three double-checked lazy getters below, so they also block each other
		/// while one of them is creating its model.
		/// </summary>
		private readonly object _lockObject = new object();
		private ManageModel _manageModel;
		private MeasureModel _measureModel;
		private SettingsModel _settingsModel;
		/// <summary>
		/// Created eagerly in the constructor, unlike the other child models, because it is
		/// readonly.
		/// </summary>
		private readonly MeasurementResultModel _measurementResultModel;
		private ImportModel _importModel;
		private LicenseModel _licenseModel;
		private SystemCheckModel _systemCheckModel;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="MainModel"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		public MainModel(IBaseModel parent)
			: base(parent, AppCore.Instance)
		{
			// Both handlers are attached before anything else so that no early event is missed.
			this.InitializationFinished += this.MainModelInitializationFinished;
			this.ActivePageChanged += this.MainModelActivePageChanged;

			ApplicationCulture.Current = new System.Globalization.CultureInfo("en-GB");

			// The logo path is resolved against the application folder, not the working directory.
			this.Core.Paths.LogoImage = Path.Combine(this.Core.Paths.ApplicationPath, @"Resources\Design\Logo\Edition3.png");

			#region Big Page

			// The big start button does not store a fixed page, because the target depends on
			// device connection and user settings at click time.
			this.BigPage = new PageDescription()
			{
				Title = LangXmf.R0004HomeMeasurement,
				Image = "appbar_control_play",
				TargetCommand = new DelegateCommand(delegate
				{
					this.Core.Commands["Core.Models.PageModel.SetPage"].Execute(this.GetMeasurementTargetPage());
				}),
			};

			#endregion

			#region MainMenu

			this.MainPageItems.Add(new PageDescription()
			{
				Title = LangXmf.R0007HomeConfiguration,
				Image = "appbar_settings",
				TargetPage = "License",
			});

			this.MainPageItems.Add(new PageDescription()
			{
				Title = LangXmf.R0009Help,
				Image = "appbar_question",
				TargetPage = "Help",
			});

			#endregion

			// This runs after the page lists are filled, so the result model sees a parent whose
			// menu is already set up.
			_measurementResultModel = new MeasurementResultModel(this);

			// Reading MeasureModel here creates that model through its lazy getter, so measurement
			// data can trigger navigation from the start.
			MeasureModel.OnDataReceived += this.OnDataReceived;
		}

		/// <summary>
		/// Gets the measurement target page.
		/// </summary>
		/// <param name="ignoreDevices">if set to <c>true</c> [ignore devices].</param>
		/// <returns>A Page name.</returns>
		public string GetMeasurementTargetPage(bool ignoreDevices = false)
		{
			// An empty device list counts as no connected device and also leads to DeviceSelect.
			if (!ignoreDevices && !MeasureModel.Devices.Any(device => device.Connected))
			{
				return "DeviceSelect";
			}

			// The per-user ExtendedView setting chooses the detailed MeasureResult page over
			// SmartResult.
			return this.Core.Settings.GetBoolean("ExtendedView", SettingsScope.User) ? "MeasureResult" : "SmartResult";
		}

		private void OnDataReceived(object sender, MeasurementEventArgs measurementEventArgs)
		{
			// Invoke blocks the raising thread until the page switch has run on the UI thread.
			System.Windows.Application.Current.Dispatcher.Invoke(this.ProceedToResultPage);
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is application initialization done.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is application initialization done; otherwise, <c>false</c>.
		/// </value>
		public bool IsApplicationInitializationDone
		{
			get
			{
				return _isApplicationInitializationDone;
			}

			set
			{
				_isApplicationInitializationDone = value;
				// Raised every time the setter runs, even if the value did not change.
				this.OnPropertyChanged("IsApplicationInitializationDone");
			}
		}

		/// <summary>
		/// Handles the ActivePageChanged event of the MainModel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="activePage">The active page.</param>
		private void MainModelActivePageChanged(object sender, string activePage)
		{
			// Once the flag is set, later page changes are ignored, so only the first visit to
			// Home counts.
			if (this.IsApplicationInitializationDone)
			{
				return;
			}

			if (activePage != "Home")
			{
				return;
			}

			this.IsApplicationInitializationDone = true;
		}

		private void MainModelInitializationFinished(object sender, EventArgs e)
		{
			// The handler removes itself, so it reacts to at most one InitializationFinished
			// event.
			this.InitializationFinished -= this.MainModelInitializationFinished;
		}

		/// <summary>
		/// Loads the license.
		/// </summary>
		protected override void LoadLicense()
		{
			// The validation callback is registered before the simple-license shortcut, so it is
			// available on every path.
			this.Core.License.ValidateLicenseFile = ValidateLicenseFile;

			// A plain-text license takes priority. When it applies, the signed license file is
			// never read.
			bool simpleLicenseLoaded = this.LoadSimpleLicense();

			if (simpleLicenseLoaded)
			{
				return;
			}

			// The product name is read before the file checks and is passed on to the key lookup
			// later. It stays null when there is no authority data or no "Product" entry.
			Dictionary<string, string> authority = this.Core.License.GetAuthorityData();
			string productName = authority?.TryGetValue("Product");

			if (!File.Exists(this.Core.Paths.AuthorityFile))
			{
				this.Core.License.LicenseState = LicenseState.AuthorityFileMissing;
				Logging.Log.Error(Logging.ErrorCodes.Get("E6H97VY"), this.Core.ApplicationName);
				return;
			}

			string licenseFile = this.Core.Paths.LicenseFile;

			// No license file
			if (!File.Exists(licenseFile))
			{
				this.Core.License.LicenseFileExists = false;
				this.Core.License.LicenseState = LicenseState.NotFound;
				Logging.Log.Info("License file {0} not found.".FormatInvariant(licenseFile));
				return;
			}

			this.Core.License.LicenseFileExists = true;

			// The authority name is read as raw text before signature checking, because it decides
			// which public key is used.
			string authorityName = GetAuthorityFromLicenseFile(licenseFile);

			if (string.IsNullOrEmpty(authorityName))
			{
				this.Core.License.LicenseState = LicenseState.UnknownAuthority;
				Logging.Log.Warning("Authority for license file could not be found");
				return;
			}

			// With authority "MyVendor", the key is looked up under "LicenseKey_MyVendor".
			string publicKey = KeyProvider.GetSignature("LicenseKey_{0}".FormatInvariant(authorityName), authorityName, productName);

			if (string.IsNullOrEmpty(publicKey))
			{
				this.Core.License.LicenseState = LicenseState.UnknownAuthority;
				Logging.Log.Warning("Authority '{0}' is invalid".FormatInvariant(authorityName));
				return;
			}

			// The field is reset first so that the null checks below can tell whether the
			// constructor succeeded.
			this._licenseValidator = null;

			try
			{
				this._licenseValidator = new LicenseValidator(publicKey, licenseFile);

				this._licenseValidator.LicenseInvalidated += this.ValidatorLicenseInvalidated;

				// Failures show up as exceptions, and each catch below maps its exception type to
				// a LicenseState.
				this._licenseValidator.AssertValidLicense();
			}
			catch (LicenseFileNotFoundException)
			{
				this.Core.License.LicenseState = LicenseState.NotFound;
				Logging.Log.Warning("No license file found");
				return;
			}
			catch (LicenseNotFoundException)
			{
				this.Core.License.LicenseState = LicenseState.Invalid;
				Logging.Log.Warning("Unable to validate existing license file");
				return;
			}
			catch (LicenseExpiredException)
			{
				// For an expired license the details are still applied, so the expiry date and
				// licensee can be shown.
				if (this._licenseValidator != null)
				{
					this.ApplyLicenseInformation();
				}
				this.Core.License.LicenseState = LicenseState.Expired;
				Logging.Log.Warning(this._licenseValidator != null ? "License expired at {0}".FormatInvariant(this._licenseValidator.ExpirationDate) : "License expired at an unknown date");
				return;
			}
			catch (RhinoLicensingException ex)
			{
				this.Core.License.LicenseState = LicenseState.Invalid;
				Logging.Log.Warning("License error - {0}: {1}".FormatInvariant(ex.GetType(), ex.Message));
				return;
			}

			if (this._licenseValidator == null)
			{
				this.Core.License.LicenseState = LicenseState.Invalid;
				Logging.Log.Warning("The license validator is null");
				return;
			}

			this.ApplyLicenseInformation();

			// CheckMachineIdentifier sets WrongMachine on failure, so a return here leaves that
			// state in place.
			if (!this.CheckMachineIdentifier())
			{
				return;
			}

			this.Core.License.LicenseState = LicenseState.Valid;
		}

		private bool LoadSimpleLicense()
		{
			// Setting NotFound here is only provisional, because LoadLicense goes on and
			// overwrites it on every later path it takes.
			if (!File.Exists(this.Core.Paths.SimpleLicenseFile))
			{
				this.Core.License.LicenseState = LicenseState.NotFound;
				return false;
			}

			string simpleLicense = File.ReadAllText(this.Core.Paths.SimpleLicenseFile);

			if (string.IsNullOrWhiteSpace(simpleLicense))
			{
				this.Core.License.LicenseState = LicenseState.NotFound;
				return false;
			}

			// Whether the text is a valid license is decided entirely by ApplySimpleLicense.
			bool success = this.Core.License.ApplySimpleLicense(simpleLicense);
			return success;
		}

		public void ProceedToResultPage()
		{
			// Passing true skips the device check. Data has already arrived, so the result page is
			// opened directly.
			string nextPage = GetMeasurementTargetPage(true);
			this.Core.Commands["Core.Models.PageModel.SetPage"].Execute(nextPage);
		}

		private bool CheckMachineIdentifier()
		{
			// Trial licenses are not tied to a machine.
			if (this._licenseValidator.LicenseType == LicenseType.Trial)
			{
				return true;
			}

			// If the MachineId attribute is missing, the value is null. That fails the comparison
			// unless the local identifier is null too.
			string macId = this._licenseValidator.LicenseAttributes.ContainsKey("MachineId") ? this._licenseValidator.LicenseAttributes["MachineId"] : null;

			string localId = this.Core.License.MachineIdentifier;

			if (macId != localId)
			{
				this.Core.License.LicenseState = LicenseState.WrongMachine;
				Logging.Log.Warning("License is not for this machine. Provided machine id: {0}, this machine id: {1}".FormatInvariant(macId, localId));

				return false;
			}

			return true;
		}

		private void ApplyLicenseInformation()
		{
			this.Core.License.LicenseCategory = GetLicenseCategory(this._licenseValidator.LicenseType);
			this.Core.License.ExpirationDate = this._licenseValidator.ExpirationDate.ToLocalTime();
			this.Core.License.Licensee = this._licenseValidator.Name;
			// The identifier is upper-cased, so differently cased UserId text looks the same when
			// shown.
			this.Core.License.Identifier = this._licenseValidator.UserId.ToString().ToUpperInvariant();
			// The list is cleared before it is refilled, so repeated calls, such as the expired
			// path followed by another load, do not duplicate entries.
			this.Core.License.Attributes.Clear();

			foreach (KeyValuePair<string, string> licenseAttribute in this._licenseValidator.LicenseAttributes)
			{
				this.Core.License.Attributes.Add(new KeyValuePair<string, string>(licenseAttribute.Key, licenseAttribute.Value));
			}

			// This fixed entry is always appended last, after the license's own attributes.
			this.Core.License.Attributes.Add(new KeyValuePair<string, string>("License Version", "1.0"));
		}

		private static LicenseCategory GetLicenseCategory(LicenseType licenseType)
		{
			switch (licenseType)
			{
				case LicenseType.Standard:
					return LicenseCategory.Standard;
				case LicenseType.Floating:
					return LicenseCategory.Floating;
				// Any type other than Standard or Floating, Trial included, maps to Trial.
				default:
					return LicenseCategory.Trial;
			}
		}

		/// <summary>
		/// Gives the outcome as a state instead of changing Core.License, so a candidate file can
		/// be checked without affecting the loaded license.
		/// </summary>
		private LicenseState ValidateLicenseFile(string fileName)
		{
			Dictionary<string, string> authority = this.Core.License.GetAuthorityData();
			string productName = authority?.TryGetValue("Product");

			string authorityName = GetAuthorityFromLicenseFile(fileName);

			// Authority not found.
			if (string.IsNullOrEmpty(authorityName))
			{
				return LicenseState.UnknownAuthority;
			}

			string publicKey = KeyProvider.GetSignature("LicenseKey_{0}".FormatInvariant(authorityName), authorityName, productName);

			if (string.IsNullOrEmpty(publicKey))
			{
				return LicenseState.UnknownAuthority;
			}

			LicenseValidator licValidator = new LicenseValidator(publicKey, fileName);

			try
			{
				licValidator.AssertValidLicense();
				return LicenseState.Valid;
			}
			catch (RhinoLicensingException)
			{
				return LicenseState.Invalid;
			}
		}

		/// <summary>
		/// Reads the authority as plain text, without parsing XML or checking a signature. For
		/// example, `Authority="My Vendor"` becomes "MyVendor".
		/// </summary>
		private static string GetAuthorityFromLicenseFile(string fileName)
		{
			if (!File.Exists(fileName))
			{
				return null;
			}

			string license = File.ReadAllText(fileName);

			int index = license.IndexOf("Authority=\"", StringComparison.Ordinal);
			if (index < 0)
			{
				return null;
			}

			// 11 is the length of `Authority="`, so the remaining text starts at the value.
			license = license.Substring(index + 11);
			// Spaces are removed so that names with spaces map onto space-free key names.
			license = license.Substring(0, license.IndexOf('"')).Replace(" ", string.Empty);

			return license;
		}

		private void ValidatorLicenseInvalidated(InvalidationType invalidationType)
		{
			// The state is set to Expired whatever the invalidation type is.
			this.Core.License.LicenseState = LicenseState.Expired;
			// BeginInvoke queues the page change and does not wait for it.
			System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				this.SetPage("InvalidLicense", true, false);
			}));
		}

		/// <summary>
		/// Runs the initialization.
		/// </summary>
		protected override void RunInitialization()
		{
			base.StatusText = "Preparing internal states...";

			// If the stored value equals long.MinValue, the current ticks are written once, so
			// later starts keep the first value.
			long firstStartTicks = this.Core.Settings.GetLong("FirstStart", SettingsScope.Application);

			if (firstStartTicks == long.MinValue)
			{
				firstStartTicks = DateTime.Now.Ticks;
				this.Core.Settings.SetLong("FirstStart", firstStartTicks, SettingsScope.Application);
			}

			// The handler is attached before monitoring starts, so the first state change is
			// received.
			SystemCheckModel.OnStateChanged += this.SystemCheckModelStateChanged;
			SystemCheckModel.StartMonitoring();

			if (!this.Core.License.LicenseFileExists)
			{
				this.HomeInfoText = "Product not licensed";
			}
			else
			{
				// Truncation drops part days. For example, 10.7 remaining days becomes 10, and
				// -0.5 becomes 0.
				double days = Math.Truncate((this.Core.License.ExpirationDate - DateTime.Now).TotalDays);
				// Zero or negative days, which includes dates already past, show "expires today".
				// Fewer than 31 days shows a countdown, and longer periods show "Product
				// licensed".
				this.HomeInfoText = days <= 0 ? "License expires today" : days < 31 ? "License expires in {0:0} days".FormatInvariant(days) : "Product licensed";
			}

			base.StatusText = "Finishing...";
		}

		private void SystemCheckModelStateChanged(object sender, EventArgs eventArgs)
		{
			// The clear is queued first. Queued items of equal priority run in order, so it runs
			// before the adds queued below.
			System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				this.PermanentStatusTexts.Clear();
			}));

			SystemCheckModel model = sender as SystemCheckModel;

			// If nothing is at Warning or above, the list is only cleared.
			if (model == null || model.WorstState < CheckState.Warning)
			{
				return;
			}

			foreach (KeyValuePair<ISystemCheck, CheckState> check in model.Checks)
			{
				// Only checks at Warning or worse are listed.
				if (check.Value < CheckState.Warning)
				{
					continue;
				}

				// Each entry is built on the calling thread and only added to the list on the UI
				// thread.
				PermanentStatusInfo info = new PermanentStatusInfo() { Icon = "appbar_warning", Text = check.Key.TitleText };

				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.PermanentStatusTexts.Add(info);
				}));
			}
		}

		/// <summary>
		/// Does nothing, so no events are detached here.
		/// </summary>
		public override void Destroy(DestroyReason reason, string details)
		{
		}

		/// <summary>
		/// Gets the settings model.
		/// </summary>
		public SettingsModel SettingsModel
		{
			get
			{
				// This getter and MeasureModel use no lock, unlike the locked getters further
				// down.
				return _settingsModel ?? (_settingsModel = new SettingsModel(this));
			}
		}

		/// <summary>
		/// Gets the measure model.
		/// </summary>
		public MeasureModel MeasureModel
		{
			get
			{
				return _measureModel ?? (_measureModel = new MeasureModel(this));
			}
		}

		/// <summary>
		/// Gets the measurement result model.
		/// </summary>
		public MeasurementResultModel MeasurementResultModel
		{
			get
			{
				return _measurementResultModel;
			}
		}

		/// <summary>
		/// Gets the result container model.
		/// </summary>
		public ManageModel ManageModel
		{
			get
			{
				return _manageModel ?? (_manageModel = new ManageModel(this));
			}
		}

		/// <summary>
		/// Gets the import model.
		/// </summary>
		public ImportModel ImportModel
		{
			get
			{
				// The fast path skips the lock once the model exists. Only the first creation is
				// synchronized.
				if (_importModel != null)
				{
					return _importModel;
				}

				lock (_lockObject)
				{
					return _importModel ?? (_importModel = new ImportModel(this));
				}
			}
		}

		/// <summary>
		/// Gets the license model.
		/// </summary>
		public LicenseModel LicenseModel
		{
			get
			{
				if (_licenseModel != null)
				{
					return _licenseModel;
				}

				lock (_lockObject)
				{
					return _licenseModel ?? (_licenseModel = new LicenseModel(this));
				}
			}
		}

		/// <summary>
		/// Gets the system check model.
		/// </summary>
		public SystemCheckModel SystemCheckModel
		{
			get
			{
				if (_systemCheckModel != null)
				{
					return _systemCheckModel;
				}

				lock (_lockObject)
				{
					return _systemCheckModel ?? (_systemCheckModel = new SystemCheckModel(this));
				}
			}
		}
	}
}
