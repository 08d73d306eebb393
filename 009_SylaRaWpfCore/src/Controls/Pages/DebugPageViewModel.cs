/*
 * Provides the debug page's bindings. These are a name-to-value table of the core Paths object's
 * properties, built by reflection on first read and then cached; one command that starts a process
 * from a path; one that resizes the main window from a "WxH" text; and an IsDebug flag mirroring
 * GlobalProperties. The constructor subscribes to the global PropertyChanged event and only
 * Destroy detaches it, so Destroy must run to release this instance from the global object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

using SylaRa.Core.Commands;
using SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Helper;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;

namespace SylaRa.WpfCore.Controls.Pages {
	internal sealed class DebugPageViewModel : BaseViewModel {
		private readonly PageMangerModel _pageMangerModel;
		private IDictionary<string, string> _paths;

		public DebugPageViewModel(PageMangerModel model)
			: base(model) {
			_pageMangerModel = model;

			StartProcessCommand = new DelegateCommand(ExecuteStartProcessCommand);
			ResizeCommand = new DelegateCommand(ExecuteResizeCommand);

			GlobalProperties.Instance.PropertyChanged += GlobalPropertiesPropertyChanged;
		}

		private static void ExecuteResizeCommand(object context) {
			var resolution = context.ToString();

			// For example, "1280x720" splits into "1280" and "720", setting Width 1280 and Height
			// 720; only a lowercase x separates the parts.
			var splited = resolution.Split('x');

			Application.Current.MainWindow.Width = Convert.ToInt32(splited[0]);
			Application.Current.MainWindow.Height = Convert.ToInt32(splited[1]);
		}

		public DelegateCommand StartProcessCommand { get; private set; }
		public DelegateCommand ResizeCommand { get; private set; }

		public bool IsDebug {
			get { return GlobalProperties.Instance.IsDebug; }
		}

		public IEnumerable<KeyValuePair<string, string>> Paths {
			get {
				// Once built, the table is reused, so later changes to Paths values do not show up
				// here.
				if (_paths != null) {
					return _paths;
				}

				_paths = new Dictionary<string, string>();

				var type = _pageMangerModel.Core.Paths.GetType();
				var properties = type.GetProperties();

				foreach (var proferty in properties) {
					_paths.Add(proferty.Name, proferty.GetValue(_pageMangerModel.Core.Paths, null).ToString());
				}

				// The table is rebuilt from the entries sorted by property name.
				_paths = _paths.OrderBy(path => path.Key)
							   .ToDictionary(path => path.Key, path => path.Value);

				return _paths;
			}
		}

		private void GlobalPropertiesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only IsDebug changes are forwarded, so bindings to this view model's IsDebug
			// refresh.
			if (e.PropertyName != "IsDebug") {
				return;
			}

			OnPropertyChanged("IsDebug");
		}

		private static void ExecuteStartProcessCommand(object context) {
			// A missing command parameter is logged and no process is started.
			if (context == null) {
				Log.ExceptionPrevent("Context of StartProcessCommand was null");
				return;
			}

			var path = context.ToString();

			ProcessHelper.Start(path);
		}

		public override void Destroy(DestroyReason reason, string details) {
			GlobalProperties.Instance.PropertyChanged -= GlobalPropertiesPropertyChanged;
		}
	}
}
