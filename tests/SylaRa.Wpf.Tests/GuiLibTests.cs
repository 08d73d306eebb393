using System.Linq;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.GuiLib.Pages.Export;
using SylaRa.Xmf.MainLib;
using Xunit;

namespace SylaRa.Tests
{
    /// <summary>
    /// The 010 view models that run without WPF, on the MainLib tests' MainModel over the AppCore
    /// singleton.
    /// </summary>
    public class GuiLibTests : IClassFixture<MainLibFixture>
    {
        private readonly MainModel _main;

        public GuiLibTests(MainLibFixture fixture)
        {
            _main = fixture.Main;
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
