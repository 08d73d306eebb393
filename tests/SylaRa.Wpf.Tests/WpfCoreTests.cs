using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SylaRa.Core.ApplicationFrame;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Controls.Pages;
using Xunit;

namespace SylaRa.Tests
{
    /// <summary>
    /// The parts of 009 WpfCore that run without WPF: the About page's legal texts and the
    /// WpfCore support codes. XDG folders point at a temp folder; the settings folders are removed.
    /// </summary>
    public class WpfCoreTests : IDisposable
    {
        private const string Company = "SylaRaWpfCoreTests";
        private readonly string _app = "App" + Guid.NewGuid().ToString("N");
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "SylaRaWpfCoreTests-" + Guid.NewGuid().ToString("N"));

        public WpfCoreTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_temp, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_temp, "config"));
        }

        public void Dispose()
        {
            var paths = new ApplicationPaths(Company, _app);
            foreach (var dir in new[] { paths.ConfigurationPath, paths.MachineData, _temp })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            var company = Path.GetDirectoryName(paths.MachineData);
            if (Directory.Exists(company) && !Directory.EnumerateFileSystemEntries(company).Any())
                Directory.Delete(company);
        }

        [Fact]
        public async Task AboutPageLoadsTheLegalTextsInTheBackground()
        {
            // MainLib holds notices too, as in the program (Mono cannot list the WPF assemblies' types)
            Assert.NotNull(typeof(SylaRa.Xmf.MainLib.MainModel).Assembly);
            var core = new TestCore(Company, _app);
            var viewModel = new AboutPageViewModel(new TestModel(core));
            var raised = new List<string>();
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            await viewModel.LoadResourceInformationAsync();

            Assert.Equal(new[] { "ResourceInformation" }, raised);
            Assert.Contains("InfoRestSharp", viewModel.ResourceInformation.Keys);
            Assert.Contains("InfoRhinoLicensing", viewModel.ResourceInformation.Keys);
            // the About page shows each as a title line, then its text
            Assert.All(viewModel.ResourceInformation.Values, text => Assert.NotEmpty(text.SkipFirstLine() ?? string.Empty));
            Assert.Equal(viewModel.ResourceInformation.Keys.OrderBy(key => key, StringComparer.Ordinal), viewModel.ResourceInformation.Keys);
            // The core's model keeps the hash for the terms check and lets the texts go.
            Assert.NotNull(core.LegalTermsModel.ResourceInformationHash);
            Assert.Empty(core.LegalTermsModel.ResourceInformation);
        }

        [Fact]
        public void ErrorCodesFindTheWpfCoreTexts()
        {
            // WpfCore must be loaded for ErrorCodes to search it.
            Assert.NotNull(typeof(AboutPageViewModel).Assembly);

            Assert.Equal("Error reading file '{0}'.", ErrorCodes.Get("E5UZJKM").Text);
            Assert.Equal("Unknown state code {0} in Transitions.", ErrorCodes.Get("E5V1PSV").Text);
        }

        private class TestCore : ApplicationCore
        {
            public TestCore(string company, string application) : base(company, application)
            {
            }
        }

        private class TestModel : IBaseModel
        {
            public TestModel(ApplicationCore core)
            {
                Core = core;
            }

            public IBaseModel ParentModel => null;

            public ApplicationCore Core { get; }

            public void Destroy(DestroyReason reason, string details)
            {
            }
        }
    }
}
