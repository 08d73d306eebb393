/*
 * Turns a MeasureModel's state into bindable values for a compact measure view: whether a busy
 * animation runs, localized status texts and the monitored device. The constructor subscribes to
 * the model's PropertyChanged and relays changes as notices for these derived properties;
 * Destroy() unsubscribes.
 */
using System.ComponentModel;
using SylaRa.Core.Extensions;
using SylaRa.Core.Models;
using SylaRa.Xmf.MainLib.Localization;
using SylaRa.Xmf.MainLib.Measurement;

namespace SylaRa.Xmf.GuiLib.Pages.MeasurePages
{
	internal sealed class SmallMeasureViewModel: BaseViewModel
	{
		private readonly MeasureModel _measureModel;

		public SmallMeasureViewModel(MeasureModel measureModel) : base(measureModel)
		{
			_measureModel = measureModel;

			_measureModel.PropertyChanged += MeasureModelPropertyChanged;
		}

		/// <summary>
		/// True only for these seven states; any other MeasurementState gives false.
		/// </summary>
		public bool WorkingAnimationActive => _measureModel.MeasurementState == MeasurementState.Initializing ||
		                                      _measureModel.MeasurementState == MeasurementState.ScanningDevices ||
		                                      _measureModel.MeasurementState == MeasurementState.AttachingDevices ||
		                                      _measureModel.MeasurementState == MeasurementState.Measuring ||
		                                      _measureModel.MeasurementState == MeasurementState.Canceling ||
		                                      _measureModel.MeasurementState == MeasurementState.Finishing ||
		                                      _measureModel.MeasurementState == MeasurementState.Processing;

		/// <summary>
		/// The key is the prefix plus the state's enum name, e.g. Measuring gives
		/// R0003MeasurementStatusMeasuring.
		/// </summary>
		public string MeasurementStatusString => LangIndex.Instance["R0003MeasurementStatus" + _measureModel.MeasurementState];

		public string MeasurementStatusShortString => LangIndex.Instance["R0008MeasurementStatus" + _measureModel.MeasurementState];

		/// <summary>
		/// Shows All Ports/Devices when LastDevice is null, empty or ends in ().
		/// </summary>
		public string MonitoringDeviceInformation => string.IsNullOrEmpty(_measureModel.LastDevice) || _measureModel.LastDevice.EndsWithOrdinal("()") ? "All Ports/Devices" : _measureModel.LastDevice;

		public void Destroy()
		{
			_measureModel.PropertyChanged -= MeasureModelPropertyChanged;
		}

		public void ControlInitialized()
		{
		}

		/// <summary>
		/// A state change raises three notices since all three properties read MeasurementState;
		/// other property names are ignored.
		/// </summary>
		private void MeasureModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
			case nameof(MeasureModel.MeasurementState):
				OnPropertyChanged(nameof(WorkingAnimationActive));
				OnPropertyChanged(nameof(MeasurementStatusString));
				OnPropertyChanged(nameof(MeasurementStatusShortString));
				break;
			case nameof(MeasureModel.LastDevice):
				OnPropertyChanged(nameof(MonitoringDeviceInformation));
				break;
			}
		}

		/// <summary>
		/// Does nothing; only the parameterless Destroy() removes the handler.
		/// </summary>
		public override void Destroy(DestroyReason reason, string details)
		{
		}
	}
}
