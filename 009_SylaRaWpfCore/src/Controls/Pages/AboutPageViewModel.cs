using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SylaRa.Core.Models;
using SylaRa.Core.Models.SpecificModels;

namespace SylaRa.WpfCore.Controls.Pages
{
    /// <summary>
    /// <see cref="AboutPageControl"/>'s view model: the legal texts of the loaded libraries, read
    /// by the core's <see cref="LegalTermsModel"/>, and the way to the change log.
    /// </summary>
    internal class AboutPageViewModel : BaseViewModel
    {
        private Dictionary<string, string> _resourceInformation = new Dictionary<string, string>();

        public AboutPageViewModel(IBaseModel model)
            : base(model)
        {
        }

        /// <summary>
        /// Legal text by its resource name ("Info..."), sorted by name. The first line of each
        /// text is its title.
        /// </summary>
        public Dictionary<string, string> ResourceInformation
        {
            get { return _resourceInformation; }
            private set
            {
                _resourceInformation = value;
                OnPropertyChanged("ResourceInformation");
            }
        }

        /// <summary>
        /// Reads the legal texts in the background. ResourceInformation is set, and its change
        /// raised, back on the calling thread's synchronization context (the UI thread).
        /// </summary>
        public async Task LoadResourceInformationAsync()
        {
            var legal = Core.LegalTermsModel;
            ResourceInformation = await Task.Run(() =>
            {
                legal.LoadResourceInformation();
                var information = legal.ResourceInformation.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                // As after the start-up check: the hash stays, the texts are let go.
                legal.ClearResourceInformation();
                return information;
            });
        }

        public void NavigateToChangeLog()
        {
            Core.Commands["Core.Models.PageModel.SetPage"].Execute("ChangeLog");
        }

        public override void Destroy(DestroyReason reason, string details)
        {
            // nothing to do
        }
    }
}
