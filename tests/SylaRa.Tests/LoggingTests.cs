/*
 * Tests the logging stack: the static Log facade and Logger instances that route entries to
 * devices by type flags, the text file device that archives older logs to a zip, the statistics
 * device that raises NewLog for chosen types, and the string, dictionary and file helpers.
 * MemoryLogDevice records each entry as 'type:message' so routing can be compared as text.
 * ErrorsTestCodes supplies one error-code text. The constructor points XDG_DATA_HOME at a fresh
 * folder before any device exists. Dispose first disposes every device registered with Log, then
 * deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using SylaRa.Core.Exceptions;
using SylaRa.Core.Extensions;
using SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Logging;
using SylaRa.Core.Logging.Behaviors;
using SylaRa.Core.Logging.Devices;
using Xunit;

namespace SylaRa.Tests
{
    /// <summary>An Errors* resource of the tests, found by ErrorCodes as the program's are.</summary>
    internal static class ErrorsTestCodes
    {
        internal static ResourceManager ResourceManager { get; } = new TextsResourceManager();

        private class TextsResourceManager : ResourceManager
        {
            /// <summary>
            /// Only ETEST01 has a text; any other name yields null, which shows up as a null Text
            /// on an unknown code.
            /// </summary>
            public override string GetString(string name, CultureInfo culture) => name == "ETEST01" ? "Cannot read '{0}'." : null;
        }
    }

    public class MemoryLogDevice : ILogDevice
    {
        public readonly List<string> Entries = new List<string>();
        public bool Disposed;
        public void Log(LogTypes type, string message) => Entries.Add(type + ":" + message);
        public void Dispose() => Disposed = true;
    }

    public class LoggingTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "sylara-log-" + Guid.NewGuid().ToString("N"));

        public LoggingTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
        }

        public void Dispose()
        {
            // Devices are disposed first because the folder being deleted holds their log files.
            Log.DisposeAllLogDevices();
            Directory.Delete(_folder, true);
        }

        private static TextFileLogDevice NewFileDevice() => new TextFileLogDevice(new ArchiveToZipBehavior(), "TestCompany", "TestApp");

        [Fact]
        public void LogEntriesAndErrorCodesReachTheTextFile()
        {
            var device = NewFileDevice();
            Log.AddLogDevice(device);
            Log.Info("started");
            // The code's text is used as a format with 'a.txt' as its argument, and the code is
            // appended in parentheses.
            Log.Error(ErrorCodes.Get("ETEST01"), "a.txt");
            Log.ExceptionPrevent("path was null");

            var text = FileHelper.ReadTextFromFile(device.FileName);
            Assert.Contains("[Info] started", text);
            Assert.Contains("[Error] Cannot read 'a.txt'. (ETEST01)", text);
            // ExceptionPrevent adds caller information in parentheses, ending with the calling
            // method's name, which the next line checks.
            Assert.Contains("[ExceptionPrevent] path was null (", text);
            Assert.Contains(":" + nameof(LogEntriesAndErrorCodesReachTheTextFile) + ")", text);
            Assert.Null(ErrorCodes.Get("ENOTHERE").Text);
        }

        [Fact]
        public void OlderLogsEndUpInTheZip()
        {
            // The first device only reveals the log folder. The second, created after old.log
            // exists, moves it into Logs.zip, while the device's own file stays in place.
            var logFolder = Path.GetDirectoryName(NewFileDevice().FileName);
            Log.DisposeAllLogDevices();
            File.WriteAllText(Path.Combine(logFolder, "old.log"), "old entry");

            var device = NewFileDevice();
            device.Dispose();

            Assert.False(File.Exists(Path.Combine(logFolder, "old.log")));
            using (var zip = ZipFile.OpenRead(Path.Combine(logFolder, "Logs.zip")))
            using (var reader = new StreamReader(zip.GetEntry("old.log").Open()))
            {
                Assert.Equal("old entry", reader.ReadToEnd());
            }
            Assert.True(File.Exists(device.FileName));
        }

        [Fact]
        public void StatisticsDeviceNotifiesOnlyItsTypesAndPassesAllOn()
        {
            var inner = new MemoryLogDevice();
            // Every entry is passed on to the inner device, which is disposed together with the
            // statistics device.
            var statistics = new StatisticsLogDevice(inner) { NotificationTypes = LogTypes.Error | LogTypes.Fatal };
            var notified = new List<LogTypes>();
            statistics.NewLog += (s, e) => notified.Add(e.LogType);
            Log.AddLogDevice(statistics, Log.AllLogTypes);

            Log.Info("i");
            Log.Error("e");
            Log.Exception(new IOException("boom"), "ctx");
            Log.DisposeAllLogDevices();

            // Exception is not in NotificationTypes, so only the Error entry notifies.
            Assert.Equal(new List<LogTypes> { LogTypes.Error }, notified);
            Assert.Equal(3, inner.Entries.Count);
            // An exception entry puts the context first, then the exception type and message.
            Assert.StartsWith("Exception:ctx - System.IO.IOException: boom (", inner.Entries[2]);
            Assert.True(inner.Disposed);
        }

        [Fact]
        public void HandlerRoutesByFlagsRefusesRecursionAndDropsFailingDevices()
        {
            var outer = new Logger();
            var inner = new Logger();
            var errors = new MemoryLogDevice();
            var all = new MemoryLogDevice();
            inner.AddLogDevice(errors, LogTypes.Error);
            outer.AddLogDevice(inner);
            outer.AddLogDevice(all);
            // Registering outer under inner would form a loop, so it is refused.
            Assert.Throws<InvalidOperationException>(() => inner.AddLogDevice(outer));

            outer.Info("i");
            outer.Error("e");
            // Advanced reaches neither device: errors accepts only Error, and the default flags of
            // AddLogDevice leave Advanced out.
            outer.Advanced("hidden");
            Assert.Equal(new[] { "Error:e" }, errors.Entries);
            Assert.Equal(new[] { "Info:i", "Error:e" }, all.Entries);

            var failing = new FailingLogDevice();
            outer.AddLogDevice(failing);
            outer.Info("x");
            outer.Info("y");
            // A device that throws is called once and removed, and its removal is logged as an
            // Exception entry to the remaining devices.
            Assert.Equal(1, failing.Calls);
            Assert.Contains(all.Entries, e => e.StartsWith("Exception:Log device FailingLogDevice was removed"));
        }

        private class FailingLogDevice : ILogDevice
        {
            public int Calls;
            public void Log(LogTypes type, string message) { Calls++; throw new IOException("disk full"); }
            public void Dispose() { }
        }

        [Fact]
        public void StringAndFileHelpersKeepTheirRules()
        {
            // An invalid format string is returned unchanged instead of throwing, and null becomes
            // '<null>'.
            Assert.Equal("{0 bad", "{0 bad".FormatSafe(1));
            Assert.Equal("a 1", "a {0}".FormatSafe(1));
            Assert.Equal("<null>", ((string)null).FormatSafe());
            Assert.Equal("first", "first\r\nsecond".GetFirstLine());
            Assert.Equal("second", "first\r\nsecond".SkipFirstLine());
            // Without a line break there is no first line, so the result is null.
            Assert.Null("single".GetFirstLine());
            // The suffix is removed repeatedly, so both '.0' parts go.
            Assert.Equal("1", "1.0.0".TrimEnd(".0"));
            Assert.Equal("v", new Dictionary<string, string> { { "k", "v" } }.TryGetValue("k"));
            Assert.Equal("d", new Dictionary<string, string>().TryGetValue("k", "d"));

            var file = Path.Combine(_folder, "f.txt");
            FileHelper.WriteAllText(file, "content");
            Assert.Equal("content", FileHelper.ReadTextFromFile(file));
            Assert.True(FileHelper.Delete(file));
            Assert.Throws<UnexpectedException>(() => FileHelper.ReadTextFromFile(file));
        }
    }
}
