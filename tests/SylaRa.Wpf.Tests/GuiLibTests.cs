using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SylaRa.Core.Models;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.GuiLib.Pages.Export;
using SylaRa.Xmf.MainLib;
using Xunit;

namespace SylaRa.Tests
{
    /// <summary>
    /// The 010 view models that run without WPF, on a MainModel over the AppCore singleton. XDG folders
    /// point at a temp folder; the folders the model writes are removed afterwards.
    /// </summary>
    public class GuiLibTests : IDisposable
    {
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "SylaRaGuiLibTests-" + Guid.NewGuid().ToString("N"));
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly string _machineCompany = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SylaRa.Core.Extensions.Helper.AsmData.Company);
        private readonly bool _hadMachineCompany;
        private readonly MainModel _main;

        public GuiLibTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_temp, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_temp, "config"));
            _hadMachineCompany = Directory.Exists(_machineCompany);
            _main = new MainModel(null);
        }

        public void Dispose()
        {
            _main.MeasureModel.Destroy(DestroyReason.PageChange, null);
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            if (Directory.Exists(_temp))
                Directory.Delete(_temp, true);
            // the settings make the machine folder; MainLib's tests, perhaps running in another
            // process, may write there, so it goes only when it holds no file
            if (!_hadMachineCompany && Directory.Exists(_machineCompany) && !Directory.EnumerateFiles(_machineCompany, "*", SearchOption.AllDirectories).Any())
                Directory.Delete(_machineCompany, true);
        }

        private static IMeasurementItem Item(string name, double gloss)
        {
            var item = new MeasurementItem { Name = name };
            item.AddValue(new MeasurementValue { Name = "60°", Value = gloss, Statistics = true });
            return item;
        }

        [Fact]
        public void ExportListAddsStatisticsFromTwoMeasurementsWithOnlyAvgChecked()
        {
            var results = _main.MeasurementResultModel;
            results.Add(Item("a", 10), true);

            // one measurement: the list holds it alone. 010 builds the page's view model through
            // MainViewModel.CreateModelInstance, i.e. this constructor; MainViewModel itself needs
            // System.Speech, which Mono lacks.
            var single = new ExportPageViewModel(_main);
            Assert.Equal(new[] { "a" }, single.Measurements.Select(m => m.Name));
            Assert.True(single.Measurements.Single().IsChecked);

            results.Add(Item("b", 30), true);
            var viewModel = new ExportPageViewModel(_main);
            var list = viewModel.Measurements;
            Assert.Equal(new[] { "a", "b", "Statistics - Avg", "Statistics - Min", "Statistics - Max", "Statistics - StdDev" }, list.Select(m => m.Name));
            Assert.Equal(new[] { false, false, true, true, true, true }, list.Select(m => m.IsStatistics));
            Assert.Equal(new[] { true, true, true, false, false, false }, list.Select(m => m.IsChecked));
            Assert.Equal(20.0, list[2].Values.Single().Value);
            // the prefix is the view model's own name: the statistics item keeps its name
            Assert.Equal("Avg", results.StatisticsModel.Statistics.First().Name);

            // counted from the start, then recounted on each check or uncheck
            Assert.Equal(3, viewModel.SelectionCount);
            list[0].IsChecked = false;
            Assert.Equal(2, viewModel.SelectionCount);
            list[4].IsChecked = true;
            Assert.Equal(3, viewModel.SelectionCount);
        }
    }
}
