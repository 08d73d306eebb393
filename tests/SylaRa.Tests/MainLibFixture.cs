/*
 * Builds one shared MainModel while keeping the machine and the test run as they were. The
 * constructor redirects the XDG data and config folders into a fresh temporary folder, records
 * whether the machine-wide company folder and the configuration folder already existed, then
 * builds the model and strips the MainModel-owned data handlers. Dispose destroys the measure
 * model, restores the thread cultures captured at construction, and deletes only the folders the
 * fixture created, plus its temporary folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SylaRa.Xmf.MainLib;
using SylaRa.Xmf.MainLib.Measurement;

namespace SylaRa.Tests
{
    /// <summary>
    /// One MainModel on the AppCore singleton (the first MeasureModel owns the simulation command).
    /// MainModel's WPF-only handlers never run: its OnDataReceived handler is detached here, and
    /// the licence test starts the system check monitor before RunInitialization subscribes to it.
    /// </summary>
    public class MainLibFixture : IDisposable
    {
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "SylaRaMainLibTests-" + Guid.NewGuid().ToString("N"));
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly string _machineCompany = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SylaRa.Core.Extensions.Helper.AsmData.Company);
        private readonly string _configuration = new SylaRa.Core.ApplicationFrame.ApplicationPaths("c", "a").ConfigurationPath;
        private readonly bool _hadMachineCompany;
        private readonly bool _hadConfiguration;

        public MainLibFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_temp, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_temp, "config"));
            _hadMachineCompany = Directory.Exists(_machineCompany);
            _hadConfiguration = Directory.Exists(_configuration);
            Main = new MainModel(null);

            // OnDataReceived is a field-like event, so its delegate list is read from the private
            // backing field of the same name. Only delegates whose target is a MainModel are
            // removed, so other subscribers stay attached.
            var field = typeof(MeasureModel).GetField("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic);
            var handlers = (Delegate)field.GetValue(Main.MeasureModel);
            foreach (var handler in handlers.GetInvocationList().Where(h => h.Target is MainModel))
                Main.MeasureModel.OnDataReceived -= (EventHandler<MeasurementEventArgs>)handler;
        }

        public MainModel Main { get; private set; }

        public void Dispose()
        {
            Main.MeasureModel.Destroy(SylaRa.Core.Models.DestroyReason.PageChange, null);
            // Setting the process-wide defaults to null makes new threads fall back to the system
            // culture.
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            // A folder that existed before the fixture maps to null and is kept.
            foreach (var dir in new[] {_hadMachineCompany ? null : _machineCompany, _hadConfiguration ? null : _configuration, _temp})
                if (dir != null && Directory.Exists(dir))
                    Directory.Delete(dir, true);
        }
    }
}
