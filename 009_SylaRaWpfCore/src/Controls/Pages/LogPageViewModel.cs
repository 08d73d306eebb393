using System.Collections.Generic;
using SylaRa.Core.Configuration;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;

namespace SylaRa.WpfCore.Controls.Pages {
	
    /// <summary>
    /// <see cref="LogPageControl"/>'s view model.
    /// Contains settings which can be changed within the GUI.
    /// </summary>
    internal class LogPageViewModel : BaseViewModel
    {
        private readonly PageMangerModel _pageMangerModel;

        /// <summary>
        /// Create an instance of LogPageViewModel.
        /// Used model.
        /// </summary>
        /// <param name="model">The model which provides data for the view model.</param>
        public LogPageViewModel(IBaseModel model) : base(model)
        {
            // The AdvancedLogging setter requires the model to be a PageMangerModel, because a
            // different type makes this field null.
            _pageMangerModel = model as PageMangerModel;            
        }

        /// <summary>
        /// Gets or sets whether advanced logging is enabled. The value is stored per user.
        /// </summary>
        public bool AdvancedLogging
        {
            get { return Log.AdvancedLogging; }
            set
            {
                // The log flag is switched before saving, so the new level applies at once. The
                // getter reads it back from Log, not from the settings.
                Log.AdvancedLogging = value;

                _pageMangerModel.Core.Settings.SetBoolean("AdvancedLogging",
                                                          value,
                                                          SettingsScope.User);

                // Raised last, so bindings read the already updated Log value.
                OnPropertyChanged("AdvancedLogging");
            }
        }

        public Dictionary<LogTypes, string> LogTypeStrings
        {
            get { return LogConstants.LogTypeStrings; }
        }
		
        public override void Destroy(DestroyReason reason, string details)
        {
            // nothing to do
        }
    }
}
