/*
 * Exercises the MainLib models through one shared MainModel from the class fixture. The tests
 * cover licence checks at start and on import, drive scanning and import, the two JalsavoIQ
 * importers, and the measure path from simulated or fake devices into results. They also cover
 * statistics, deletion and system checks. Each test instance clears the shared result model in its
 * constructor, so a test reads only the items it adds itself. Device tests push a fake IAutoDevice
 * into the measure model by invoking the private listener's list-change method through reflection.
 * Tests that change files, drives, culture, synchronization context or static check flags restore
 * them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SylaRa.Core.Configuration;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Licensing;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.MainLib;
using SylaRa.Xmf.MainLib.Environment;
using SylaRa.Xmf.MainLib.Environment.Checks;
using SylaRa.Xmf.MainLib.Import.Detectors;
using SylaRa.Xmf.MainLib.Import.JalsavoIQ;
using SylaRa.Xmf.MainLib.Import.Model;
using SylaRa.Xmf.MainLib.Localization;
using SylaRa.Xmf.MainLib.Measurement;
using SylaRa.Xmf.MainLib.Measurement.DeviceManagement;
using SylaRa.Xmf.MainLib.Measurement.DeviceManagement.Bluetooth;
using Xunit;

namespace SylaRa.Tests
{
    /// <summary>
    /// Every test gets a fresh instance of this class but the same fixture MainModel, so state one
    /// test leaves in that model is seen by the next unless it is reset.
    /// </summary>
    public class MainLibTests : IClassFixture<MainLibFixture>
    {
        private readonly MainModel _main;
        /// <summary>
        /// The main model's result list, which imports, simulations and device measurements all
        /// fill.
        /// </summary>
        private readonly MeasurementResultModel _results;

        public MainLibTests(MainLibFixture fixture)
        {
            _main = fixture.Main;
            _results = _main.MeasurementResultModel;
            // Emptied here so every test starts with no items or statistics left by an earlier
            // test.
            _results.Clear();
        }

        /// <summary>Runs the start as the program does; files written are removed afterwards.</summary>
        private void WithLicenceFiles(Action<string[]> test)
        {
            // Monitoring is started before the test body and stopped in finally, so the licence
            // checks run with the system checks active, as at program start.
            _main.SystemCheckModel.StartMonitoring();
            var paths = _main.Core.Paths;
            // Only the licence files that are absent now are recorded, and only these are deleted
            // afterwards, so files the machine already had stay untouched. The test receives this
            // array, which lets it assert that the authority file starts out missing.
            var created = new[] {paths.AuthorityFile, paths.SimpleLicenseFile, paths.LicenseFile}.Where(f => !File.Exists(f)).ToArray();
            // Remembered so the machine data directory is removed only if this helper created it.
            bool machineDirCreated = !Directory.Exists(paths.MachineData);
            Directory.CreateDirectory(paths.MachineData);
            try
            {
                test(created);
            }
            finally
            {
                _main.SystemCheckModel.StopMonitoring();
                foreach (var file in created)
                    File.Delete(file);
                if (machineDirCreated)
                    Directory.Delete(paths.MachineData, true);
            }
        }

        /// <summary>
        /// An unsigned licence body, used as the installed licence file and, with its name altered,
        /// as an import candidate.
        /// </summary>
        private const string UnsignedLicence = "<license id=\"3f2c2a44-6d1e-4a8e-9d3b-1b2f9a0c7e11\" expiration=\"2099-01-01T00:00:00\" type=\"Standard\" Authority=\"Main Lab\" MachineId=\"X\"><name>Test</name></license>";

        [Fact]
        public void LicenceAtStartAndImportAreRefusedWithoutKeyAndHomeInfoTextFollows()
        {
            // Walks the licence states in the order the files appear: no authority file, then an
            // authority file without a licence, then a simple licence code, then a licence file.
            // Each step reruns StartInitialization to evaluate them again.
            WithLicenceFiles(created =>
            {
                var paths = _main.Core.Paths;
                var license = _main.Core.License;
                Assert.Contains(paths.AuthorityFile, created);

                _main.StartInitialization(false);
                // With the authority file absent the state is AuthorityFileMissing, yet a
                // validation callback is already registered for later imports.
                Assert.Equal(LicenseState.AuthorityFileMissing, license.LicenseState);
                Assert.NotNull(license.ValidateLicenseFile);
                var announced = new List<string>();
                // Collects the property names raised from here on, to check which changes are
                // announced.
                license.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);

                // Once an authority file exists but no licence file does, the state is NotFound
                // and the main model switches to the About page with the unlicensed text.
                File.WriteAllText(paths.AuthorityFile, "Product=Xmf\n");
                _main.StartInitialization(false);
                Assert.Equal(LicenseState.NotFound, license.LicenseState);
                Assert.Contains("LicenseStateString", announced);
                Assert.False(license.LicenseFileExists);
                Assert.Equal("Product not licensed", _main.HomeInfoText);
                Assert.Equal("About", _main.ActivePage);

                // a code made for another machine is refused, and the missing licence file decides
                File.WriteAllText(paths.SimpleLicenseFile, "AXXXXXXXXXXX");
                // The simple code alone leaves the state at NotFound.
                _main.StartInitialization(false);
                Assert.Equal(LicenseState.NotFound, license.LicenseState);

                // no key is held for any authority, so a licence file never gets to its signature
                File.WriteAllText(paths.LicenseFile, UnsignedLicence);
                // With a licence file present but no key for its authority, the state stops at
                // UnknownAuthority and LicenseFileExists turns true.
                _main.StartInitialization(false);
                Assert.Equal(LicenseState.UnknownAuthority, license.LicenseState);
                Assert.True(license.LicenseFileExists);
                Assert.Equal("License expires today", _main.HomeInfoText);

                // ImportLicense runs the registered validation and keeps the refused file out
                string candidate = Path.Combine(paths.MachineData, "candidate.xml");
                // The candidate's content differs from the installed licence, so the last
                // assertion can tell whether the import replaced the installed file.
                File.WriteAllText(candidate, UnsignedLicence.Replace("Test", "Other"));
                announced.Clear();
                // The import is refused: LastError holds an ExpectedException and is announced, no
                // restart is requested, and the installed licence file keeps its content.
                license.ImportLicenseCommand.Execute(candidate);
                // Deleted at once because it lies in the machine data directory, which is kept
                // afterwards when it existed before the test.
                File.Delete(candidate);
                Assert.IsType<ExpectedException>(license.LastError);
                Assert.Contains("LastError", announced);
                Assert.False(license.RestartToApply);
                Assert.Equal(UnsignedLicence, File.ReadAllText(paths.LicenseFile));

                // A bare licence element with only an id gives the same UnknownAuthority state as
                // the full one.
                File.WriteAllText(paths.LicenseFile, "<license id=\"x\"/>");
                _main.StartInitialization(false);
                Assert.Equal(LicenseState.UnknownAuthority, license.LicenseState);
            });
        }

        /// <summary>
        /// Builds JalsavoIQ data-id text as key=value lines with the given 60° gloss text. With
        /// gonio set it adds three D lines, which the importer turns into curve points at x 19.5,
        /// 20 and 20.5.
        /// </summary>
        private static string DataId(string gloss60, bool gonio)
        {
            return "Date=2020-03-10\nSerial No.=IQ-1\nGLOSS60=" + gloss60 + "\nCOLOR=blue\n" + (gonio ? "D-0.5=12.5\nD0.0=80\nD0.5=13" : string.Empty);
        }

        [Fact]
        public void ScannerFindsDriveTreeAndStartImportFillsResults()
        {
            // the scanner only looks at the roots of the logical drives: the test makes CONFIG and
            // DATA on the first one where neither exists and it may write
            string root = null;
            // Takes the first drive root where neither CONFIG nor DATA exists and CONFIG can be
            // created; roots that refuse the write are skipped.
            foreach (var drive in Directory.GetLogicalDrives())
            {
                if (Directory.Exists(Path.Combine(drive, "CONFIG")) || Directory.Exists(Path.Combine(drive, "DATA")))
                    continue;
                try
                {
                    Directory.CreateDirectory(Path.Combine(drive, "CONFIG"));
                    root = drive;
                    break;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
            }

            // Without such a root the test returns early and passes without checking anything.
            if (root == null)
                return; // no writable drive root on this machine

            try
            {
                var batch = Path.Combine(root, "DATA", "Batch1");
                Directory.CreateDirectory(batch);
                File.WriteAllText(Path.Combine(batch, "m1.csv"), DataId("74.5", false));
                File.WriteAllText(Path.Combine(batch, "m2.csv"), DataId("80.5", true));
                // STATS.csv sits beside the measurements, but the later assertions require the
                // scan to list only m1 and m2.
                File.WriteAllText(Path.Combine(batch, "STATS.csv"), "x");

                var import = _main.ImportModel;
                import.ScanDevicesCommand.Execute(null);
                // After the scan, RootItem holds one JalsavoIQ node. Its devices include one at
                // the DATA folder made here, with batches under that device and files under each
                // batch.
                var jalsavo = import.RootItem.Children.Single();
                Assert.Equal("JalsavoIQ", jalsavo.Name);
                var device = jalsavo.Children.Single(d => d.Location == Path.Combine(root, "DATA"));
                var files = device.Children.Single(b => b.Name == "Batch1").Children.OrderBy(f => f.Name).ToList();
                Assert.Equal(new[] {"m1.csv", "m2.csv"}, files.Select(f => f.Name));
                Assert.All(files, f => Assert.Equal(typeof(JalsavoIqDataIdImporter), f.Importer));

                import.StartImport(files.Concat(new[] {new ImportItem {Name = "no importer"}}));
                // The item with no importer adds nothing and the two files arrive in order; the
                // average of 74.5 and 80.5 is 77.5.
                Assert.Equal(new[] {"m1.csv", "m2.csv"}, _results.MeasurementItems.Select(i => i.Name));
                Assert.Equal(80.5, _results.MeasurementItems[1].Values.Single(v => v.Name == "60°").Value);
                Assert.Equal(77.5, _results.StatisticsModel.Statistics.Single(s => s.Name == "Avg").Values.Single().Value);
            }
            finally
            {
                // This test made CONFIG, so it is always removed; DATA is removed only if the try
                // got as far as creating it.
                Directory.Delete(Path.Combine(root, "CONFIG"), true);
                if (Directory.Exists(Path.Combine(root, "DATA")))
                    Directory.Delete(Path.Combine(root, "DATA"), true);
            }
        }

        [Fact]
        public void DetectorPicksImporterByFirstLine()
        {
            // The two simulator samples differ in their first line and map to the two importers.
            var detector = new ImportTypeDetector();
            Assert.Equal(typeof(JalsavoIqLineByLineImporter), detector.GetImporterType(SimulatorData.JalsavoIq_Surface1));
            Assert.Equal(typeof(JalsavoIqDataIdImporter), detector.GetImporterType(SimulatorData.JalsavoIq_Firmware309_DataPlus1));
        }

        [Fact]
        public void DataIdImporterMapsValuesAndGonioCurve()
        {
            // The gloss is written with a decimal comma, yet 74.5 is expected, both under the
            // test's culture here and under de-DE below.
            var item = (MeasurementItem)new JalsavoIqDataIdImporter().Import(DataId("74,5", true), new List<string>()).Single();
            Assert.Equal("JalsavoIQ", item.Device);

            var gloss = item.Values.Single(v => v.Name == "60°");
            Assert.Equal(74.5, gloss.Value);
            Assert.Equal(CompareOption.GreaterIsBetter, gloss.CompareOption);
            Assert.Equal(MeasurementValueSignificance.Regular, gloss.Significance);
            Assert.True(gloss.Statistics);
            // S/N is kept but marked Unimportant.
            Assert.Equal(MeasurementValueSignificance.Unimportant, item.Values.Single(v => v.Name == "S/N").Significance);

            // COLOR is a key the importer does not map, yet it is still imported, flagged unknown
            // and excluded from comparison.
            var unknown = item.Values.Single(v => v.Name == "COLOR");
            Assert.True(unknown.UnknownValue);
            Assert.Equal(CompareOption.NoCompare, unknown.CompareOption);

            var curve = item.Series.Cast<MeasurementSeries>().Single();
            Assert.Equal("Gonio Curve", curve.Title);
            // Each gonio x value is its D offset plus 20: -0.5 gives 19.5, 0.0 gives 20 and 0.5
            // gives 20.5.
            Assert.Equal(new[] {19.5, 20.0, 20.5}, curve.Points.Select(p => p.ValueX));

            // Without the D lines no series is created.
            Assert.Empty(new JalsavoIqDataIdImporter().Import(DataId("1", false), new List<string>()).Single().Series);

            // the same where the current culture writes a decimal comma
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes a decimal comma, so both the gloss and the gonio offsets must parse to
            // the same numbers. The thread is shared with other tests, so the previous culture is
            // restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var german = new JalsavoIqDataIdImporter().Import(DataId("74,5", true), new List<string>()).Single();
                Assert.Equal(74.5, german.Values.Single(v => v.Name == "60°").Value);
                Assert.Equal(new[] {19.5, 20.0, 20.5}, german.Series.Single().Points.Select(p => p.ValueX));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LineByLineImporterReadsEachDeviceAndFirmwareForm()
        {
            // Helpers that import one text to its single item and read a value by name.
            Func<string, IMeasurementItem> import = text => new JalsavoIqLineByLineImporter().Import(text, new List<string>()).Single();
            Func<IMeasurementItem, string, object> value = (item, name) => item.Values.Single(v => v.Name == name).Value;

            var iq = import(SimulatorData.JalsavoIq_Surface1);
            Assert.Equal("JalsavoIQ", value(iq, "Device"));
            Assert.Equal(40.2, value(iq, "20°"));
            Assert.Equal(150, value(iq, "CDiode"));
            Assert.Equal(MeasurementValueSignificance.Important, iq.Values.Single(v => v.Name == "Haze").Significance);
            var curve = iq.Series.Single();
            // The curve starts at x 16.01, and its highest point lies near x 20.
            Assert.Equal(16.01, curve.Points.First().ValueX);
            Assert.InRange(curve.Points.OrderByDescending(p => p.ValueY).First().ValueX, 19.9, 20.1);

            // the 60° model: no 20° or 85°, RSPEC before RIQ
            var iq60 = import(SimulatorData.JalsavoIq60_SurfaceA);
            Assert.Equal(68.4, value(iq60, "60°"));
            Assert.DoesNotContain(iq60.Values, v => v.Name == "20°" || v.Name == "85°");
            Assert.Equal(29.5, value(iq60, "RSPEC"));

            // firmware 2.01: a text line before the readings is skipped and the image mode is absent
            var old = import(SimulatorData.JalsavoIQ_Surface1_Firmware201);
            Assert.Equal(40.5, value(old, "20°"));
            Assert.Equal("unknown", value(old, "Image"));
            // firmware 3.05: a zero before the central diode is passed over
            Assert.Equal(150, value(import(SimulatorData.JalsavoIQ_Surface4_Firmware305), "CDiode"));
        }

        /// <summary>
        /// A serial device driven by the test. Connect counts calls and reports Connected, and
        /// Dispose reports Disconnected. SetStatus raises StateChanged with the new and old status,
        /// and Measure raises DataAvailable and then DataReceived with the given text.
        /// </summary>
        private sealed class FakeDevice : IAutoDevice
        {
            public string Name { get; set; }
            /// <summary>
            /// Identifier equals Name, so a GUID-based name gives each test its own device
            /// identity, including in stored connection settings.
            /// </summary>
            public string Identifier => Name;
            public ConnectionType Connection => ConnectionType.Serial;
            public DeviceStatus Status { get; private set; }
            public int ConnectCalls { get; private set; }
            public event EventHandler<DeviceStatusEventArgs> StateChanged;
            public event EventHandler<DeviceEventArgs> DataAvailable;
            public event EventHandler<DataEventArgs> DataReceived;

            public void Connect()
            {
                ConnectCalls++;
                SetStatus(DeviceStatus.Connected);
            }

            public void Dispose() => SetStatus(DeviceStatus.Disconnected);

            public void SetStatus(DeviceStatus status)
            {
                var old = Status;
                Status = status;
                StateChanged?.Invoke(this, new DeviceStatusEventArgs(status, old));
            }

            public void Measure(string data)
            {
                DataAvailable?.Invoke(this, new DeviceEventArgs());
                DataReceived?.Invoke(this, new DataEventArgs(data));
            }
        }

        private void ChangeDeviceList(IEnumerable<IAutoDevice> connected, IEnumerable<IAutoDevice> disconnected)
        {
            // Reads the measure model's private _defaultDeviceListener field and invokes its
            // private RaiseDeviceListChanged method, so a fake device appears or disappears as a
            // detected one would. If either member is renamed, the reflection lookup returns null
            // and these tests fail with a NullReferenceException.
            var listener = typeof(MeasureModel).GetField("_defaultDeviceListener", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_main.MeasureModel);
            listener.GetType().GetMethod("RaiseDeviceListChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(listener, new object[] {connected, disconnected});
        }

        [Fact]
        public void SimulationCommandRunsDataThroughReceivePathIntoResults()
        {
            var measure = _main.MeasureModel;
            MeasurementEventArgs received = null;
            EventHandler<MeasurementEventArgs> handler = (s, e) => received = e;
            measure.OnDataReceived += handler;
            try
            {
                // The simulation command is looked up by name in the core command table; its
                // argument names a SimulatorData sample.
                var command = _main.Core.Commands["XMF.Measure.StartSimulation"];
                command.Execute("JalsavoIq_Firmware309_DataPlus2");
                // An unknown sample name is executed too; the single item checked below shows that
                // it added nothing and did not throw.
                command.Execute("NoSuchSimulation");
            }
            finally
            {
                measure.OnDataReceived -= handler;
            }

            // received holds the arguments of the last event, and their item is the same object
            // that was added to the results.
            var item = received.MeasurementItems.Single();
            Assert.Same(item, _results.MeasurementItems.Single());
            Assert.Equal(55.9, item.Values.Single(v => v.Name == "20°").Value);
            // With no device connected the model stays in ScanningDevices.
            Assert.Equal(MeasurementState.ScanningDevices, measure.MeasurementState);
        }

        [Fact]
        public void DeviceStatesFollowConnectMeasureAndRemoval()
        {
            var measure = _main.MeasureModel;
            // The GUID in the name keeps this device's stored connect setting apart from other
            // tests and runs.
            var device = new FakeDevice {Name = "Fake" + Guid.NewGuid().ToString("N")};
            ChangeDeviceList(new[] {device}, new IAutoDevice[0]);
            try
            {
                // A newly listed device starts disconnected, and the model reports NoneConnected.
                Assert.Equal(MeasurementState.NoneConnected, measure.MeasurementState);
                var controller = measure.Devices.Single();
                Assert.Equal(DeviceStatus.Disconnected, controller.Status);

                var states = new List<MeasurementState>();
                // Records the state at every property change, to see the transitions a measurement
                // passes through.
                measure.PropertyChanged += (s, e) => states.Add(measure.MeasurementState);
                // Setting Connected on the controller calls Connect exactly once.
                controller.Connected = true;
                Assert.Equal(1, device.ConnectCalls);
                Assert.Equal(DeviceStatus.Connected, controller.Status);
                Assert.Equal(MeasurementState.Monitoring, measure.MeasurementState);

                states.Clear();
                device.Measure(SimulatorData.JalsavoIq_Surface4);
                // Distinct collapses repeated notifications, leaving Measuring followed by
                // Monitoring.
                Assert.Equal(new[] {MeasurementState.Measuring, MeasurementState.Monitoring}, states.Distinct().ToArray());
                Assert.Equal(15.3, _results.MeasurementItems.Single().Values.Single(v => v.Name == "20°").Value);

                // an unexpected drop is reconnected while the wish stands
                device.SetStatus(DeviceStatus.Disconnected);
                // The drop to Disconnected makes the controller connect again because Connected is
                // still true, so Connect has now been called twice.
                Assert.Equal(2, device.ConnectCalls);
            }
            finally
            {
                // Removing the device in finally keeps it out of later tests even when an
                // assertion failed.
                ChangeDeviceList(new IAutoDevice[0], new[] {device});
            }

            // Once the device is removed, the list is empty and the model falls back to
            // ScanningDevices.
            Assert.Empty(measure.Devices);
            Assert.Equal(MeasurementState.ScanningDevices, measure.MeasurementState);
            // the status bar's short text exists for every state
            Assert.All(Enum.GetNames(typeof(MeasurementState)), state => Assert.NotEqual("R0008MeasurementStatus" + state, LangIndex.Instance["R0008MeasurementStatus" + state]));
        }

        /// <summary>
        /// A synchronization context whose Send runs the callback inline while this context is
        /// Current, so a handler can see which context called it.
        /// </summary>
        private sealed class RecordingContext : SynchronizationContext
        {
            public override void Send(SendOrPostCallback d, object state)
            {
                var previous = Current;
                // Installed only for the call and restored in finally, so the context is visible
                // only inside the callback.
                SetSynchronizationContext(this);
                try
                {
                    d(state);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }

        [Fact]
        public void ItemsReceivedOnAnotherThreadReachSubscribersOnTheModelsContext()
        {
            var context = new RecordingContext();
            var previous = SynchronizationContext.Current;
            // The context is current only while this second result model is constructed; the test
            // thread continues without it afterwards.
            SynchronizationContext.SetSynchronizationContext(context);
            var results = new MeasurementResultModel(_main);
            SynchronizationContext.SetSynchronizationContext(previous);
            try
            {
                SynchronizationContext seen = null;
                results.MeasurementItemsChanged += (s, e) => seen = SynchronizationContext.Current;

                // The simulation runs on a thread-pool thread and Wait blocks until it ends; the
                // change event must still reach the handler through this context's Send.
                Task.Run(() => _main.Core.Commands["XMF.Measure.StartSimulation"].Execute("JalsavoIq_Surface4")).Wait();

                Assert.Single(results.MeasurementItems);
                Assert.Same(context, seen);
            }
            finally
            {
                // Destroyed in finally so the extra result model does not outlive the test.
                results.Destroy(SylaRa.Core.Models.DestroyReason.PageChange, null);
            }
        }

        [Fact]
        public void ConnectWishIsStoredPerDevice()
        {
            var name = "Fake" + Guid.NewGuid().ToString("N");
            // Turning Connected on stores a user setting named ConnectionFlag followed by the
            // device name.
            var first = new DeviceController(new FakeDevice {Name = name}, _main.MeasureModel);
            first.Connected = true;
            Assert.True(_main.Core.Settings.GetBoolean("ConnectionFlag" + name, SettingsScope.User));

            var again = new FakeDevice {Name = name};
            // A new controller for a device with the same name reads the stored setting and
            // connects that device at once.
            Assert.True(new DeviceController(again, _main.MeasureModel).Connected);
            Assert.Equal(1, again.ConnectCalls);

            var other = new FakeDevice {Name = name + "2"};
            // A different name has no stored flag, so no connection is attempted.
            Assert.False(new DeviceController(other, _main.MeasureModel).Connected);
            Assert.Equal(0, other.ConnectCalls);

            // Turning Connected off clears the stored flag, so the setting does not carry over to
            // later runs.
            first.Connected = false;
            Assert.False(_main.Core.Settings.GetBoolean("ConnectionFlag" + name, SettingsScope.User));
        }

        [Fact]
        public void DataRagmanBatchesLinesBetweenSofAndEof()
        {
            var batches = new List<string>();
            int started = 0;
            // Text is fed in arbitrary chunks. A batch runs from SOF to EOF and may span several
            // Feed calls, CRLF after SOF is accepted, and OnDataFed fires twice for these inputs.
            var ragman = new DataRagman();
            ragman.OnBatch += (s, e) => batches.Add(e.Data);
            ragman.OnDataFed += () => started++;

            // Noise, and an EOF with no SOF before it, yield nothing.
            ragman.Feed("noise\nEOF\n");
            ragman.Feed("SOF\r\nA=1\nB=");
            Assert.Empty(batches);
            ragman.Feed("2\nEOF\n");
            // The second SOF discards the partial batch holding "lost", so only C=3 forms the last
            // batch.
            ragman.Feed("SOF\nlost\nSOF\nC=3\nEOF\n");

            Assert.Equal(new[] {"A=1\nB=2\n", "C=3\n"}, batches);
            Assert.Equal(2, started);
        }

        /// <summary>
        /// Builds an item with a 60° gloss value that feeds statistics and an S/N value that does
        /// not.
        /// </summary>
        private static IMeasurementItem Item(string name, double gloss)
        {
            var item = new MeasurementItem {Name = name};
            item.AddValue(new MeasurementValue {Name = "60°", Value = gloss, Statistics = true, CompareOption = CompareOption.GreaterIsBetter});
            item.AddValue(new MeasurementValue {Name = "S/N", Value = "1"});
            return item;
        }

        [Fact]
        public void StatisticsExistFromTwoMeasurements()
        {
            int available = 0;
            _results.StatisticsModel.StatisticsAvailable += (s, e) => available++;
            // Item b is added with false. Statistics are still empty after two items, and adding c
            // with true brings them over all three values; StatisticsAvailable has fired twice by
            // then.
            _results.Add(Item("a", 10), true);
            Assert.Empty(_results.StatisticsModel.Statistics);
            _results.Add(Item("b", 20), false);
            Assert.Empty(_results.StatisticsModel.Statistics);
            _results.Add(Item("c", 30), true);
            Assert.Equal(2, available);

            var statistics = _results.StatisticsModel.Statistics.ToDictionary(s => s.Name, s => s.Values.Single());
            Assert.Equal(new[] {"Avg", "Min", "Max", "StdDev"}, statistics.Keys);
            Assert.Equal(20.0, statistics["Avg"].Value);
            Assert.Equal(10.0, statistics["Min"].Value);
            Assert.Equal(30.0, statistics["Max"].Value);
            // The sample deviation of 10, 20 and 30 is 10: the squared deviations 100, 0 and 100
            // sum to 200, which divided by n-1 = 2 gives 100, whose root is 10.
            Assert.Equal(10.0, (double)statistics["StdDev"].Value, 9);
            Assert.Equal("60°", statistics["Avg"].Name);
            Assert.Equal(CompareOption.GreaterIsBetter, statistics["Avg"].CompareOption);
        }

        [Fact]
        public void DeleteByIndicesAndClear()
        {
            var items = new[] {Item("a", 1), Item("b", 2), Item("c", 3)};
            foreach (var item in items)
                _results.Add(item, true);

            var deleted = new List<IMeasurementItem>();
            int changed = 0;
            _results.MeasurementItemDeleted += (s, e) => deleted.Add(e);
            _results.MeasurementItemsChanged += (s, e) => changed++;

            // The indices come as a comma list and 7 is out of range. Deleted events arrive as c
            // then a, highest index first, and b remains.
            _results.DeleteMeasurementCommand.Execute("0,2,7");
            Assert.Equal(new[] {items[1]}, _results.MeasurementItems);
            Assert.Equal(new[] {items[2], items[0]}, deleted);
            // With a single item left, the statistics are gone again.
            Assert.Empty(_results.StatisticsModel.Statistics);

            // Text that is not an index list changes nothing; the one change event counted so far
            // came from the first deletion.
            _results.DeleteMeasurementCommand.Execute("x");
            Assert.Single(_results.MeasurementItems);
            Assert.Equal(1, changed);

            // Clear raises one more change event and a deleted event for the remaining item.
            _results.Clear();
            Assert.Empty(_results.MeasurementItems);
            Assert.Equal(2, changed);
            // the chart removes its series on this event, also for Remove all
            Assert.Equal(new[] {items[2], items[0], items[1]}, deleted);
        }

        [Fact]
        public void SystemCheckFindsDataWedgeCheckAndReportsState()
        {
            // A fresh model finds its checks by scanning types, FailingCheck below included, and
            // each check starts as Unknown.
            var model = new SystemCheckModel(_main);
            int changes = 0;
            model.OnStateChanged += (s, e) => changes++;
            var check = model.Checks.Keys.OfType<JalsavoDataWedgeCheck>().Single();
            Assert.Equal(CheckState.Unknown, model.Checks[check]);

            // One start and stop cycle runs the checks, sets the DataWedge check to Good and
            // raises one state change.
            model.StartMonitoring();
            model.StopMonitoring();

            Assert.Equal(CheckState.Good, model.Checks[check]);
            Assert.Equal(CheckState.Good, model.WorstState);
            Assert.Equal("Jalsavo Data Widget is not running", check.TitleText);
            Assert.Equal(1, changes);

            // a check that throws stops that run only; the next one runs again
            var failing = model.Checks.Keys.OfType<FailingCheck>().Single();
            FailingCheck.Failing = true;
            try
            {
                // StartMonitoring passes the exception on. The static flag is reset in finally
                // because every FailingCheck instance reads it.
                Assert.Throws<InvalidOperationException>(() => model.StartMonitoring());
                model.StopMonitoring();
            }
            finally
            {
                FailingCheck.Failing = false;
            }
            // With the flag off the next run completes, and its Warning result raises WorstState
            // to Warning; Result is set back to Good afterwards.
            FailingCheck.Result = CheckState.Warning;
            model.StartMonitoring();
            model.StopMonitoring();
            FailingCheck.Result = CheckState.Good;
            Assert.Equal(CheckState.Warning, model.Checks[failing]);
            Assert.Equal(CheckState.Warning, model.WorstState);
        }

        /// <summary>A system check the type scan finds like any other; it throws while Failing is set.</summary>
        private sealed class FailingCheck : ISystemCheck
        {
            /// <summary>
            /// Static, so one setting governs every instance any SystemCheckModel creates.
            /// </summary>
            public static bool Failing;
            public static CheckState Result = CheckState.Good;

            public string TitleText { get; set; }

            public CheckState Check()
            {
                if (Failing)
                    throw new InvalidOperationException("check failed");
                return Result;
            }
        }
    }
}
