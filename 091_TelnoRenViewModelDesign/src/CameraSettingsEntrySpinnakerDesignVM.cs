using System;
using TelnoRen.ViewModel.Interfaces;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design
{
	/// <summary>
	/// Design-time camera settings entry spinnaker.
	/// </summary>
	public class CameraSettingsEntrySpinnakerDesignVM : ICameraSettingsEntrySpinnakerConfigVM
	{
		/// <summary>
		/// Manual dispose of unmanaged resources.
		/// </summary>
		public void Dispose()
		{
            // stub of IDisposable
		}

		/// <summary>
		/// Exposure time (in uS) or frames per second (FPS)
		/// </summary>
		public SettingsEntryListValueVM<string> ExposureMode { get; set; }

		/// <summary>
		/// Exposure value in the units selected.
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> ExposureValue { get; set; }

		/// <summary>
		/// Minimum value for auto calibration
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> ExposureAutoLowerLimitValue { get; set; }

		/// <summary>
		/// Maximum value for auto calibration
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> ExposureAutoUpperLimitValue { get; set; }

		/// <summary>
		/// On is Fixed, Off is Variable.
		/// </summary>
		public SettingsEntryListValueVM<string> ExposureAutoCompensationMode { get; set; }

		/// <summary>
		/// Compensation value for auto exposure.
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> ExposureAutoCompensationValue { get; set; }

		/// <summary>
		/// FrameRate is Fixed, or Variable.
		/// </summary>
		public SettingsEntryBoolValueVM FrameRateMode { get; set; }

		/// <summary>
		/// FrameRate value for fixed mode.
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> FrameRateValue { get; set; }

		/// <summary>
		/// Value for auto variable frame rate.
		/// </summary>
		public SettingsEntryListValueVM<string> FrameRateAutoMode { get; set; }

		/// <summary>
		/// On is Fixed, Off is Variable.
		/// </summary>
		public SettingsEntryListValueVM<string> GainMode { get; set; }

		/// <summary>
		/// Gain value for fixed mode.
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> GainValue { get; set; }

		/// <summary>
		/// Low value for auto range.
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> GainAutoLowerLimit { get; set; }

		/// <summary>
		/// High value for auto range.
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> GainAutoUpperLimit { get; set; }

		/// <summary>
		/// Gamma value.
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> Gamma { get; set; }

		/// <summary>
		/// Turns Gamma off, if false.
		/// </summary>
		public SettingsEntryBoolValueVM GammaEnabled { get; set; }

		/// <summary>
		/// None of the settings entries below are set, so each one stays null unless assigned;
		/// bindings will see null.
		/// </summary>
		public SettingsEntryMinMaxValueVM<double> BlackLevel { get; set; }

		public SettingsEntryBoolValueVM BlackLevelEnabled { get; set; }

		public SettingsEntryListValueVM<string> WhiteBalanceMode { get; set; }

		public SettingsEntryMinMaxValueVM<double> WhiteBalanceRatio { get; set; }

		public SettingsEntryListValueVM<string> WhiteBalanceAutoProfile { get; set; }

		public SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoDamping { get; set; }

		public SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoLowerLimit { get; set; }

		public SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoUpperLimit { get; set; }

		/// <summary>
		/// Image capture width in Pixels.
		/// </summary>
		public SettingsEntryMinMaxValueVM<Int64> Width { get; set; }

		/// <summary>
		/// Device Link throughput limit in bytes per second. This value is useful for controlling bandwidth.
		/// </summary>
		public SettingsEntryMinMaxValueVM<Int64> DeviceLinkThroughputLimit { get; set; }

		/// <summary>
		/// GigE packet size (magic packet on Spinaker Scout cameras).
		/// </summary>
		public SettingsEntryMinMaxValueVM<Int64> GevPacketSize { get; set; }

		/// <summary>
		/// This command resets the settings back to Spinaker defaults.
		/// </summary>
		public ICommand ResetSettings { get; set; }

		/// <summary>
		/// The Grey/Gray spelling difference between these names comes from the interface and must
		/// match it exactly.
		/// </summary>
		public SettingsEntryListValueVM<string> ExposureTargetGreyValueAutoMode { get; set; }

		public SettingsEntryMinMaxValueVM<double> ExposureTargetGreyValue { get; set; }

		public SettingsEntryMinMaxValueVM<double> ExposureTargetGrayValueLowerLimit { get; set; }

		public SettingsEntryMinMaxValueVM<double> ExposureTargetGrayValueUpperLimit { get; set; }

		/// <summary>
		/// Image capture height in Pixels.
		/// </summary>
		public SettingsEntryMinMaxValueVM<Int64> Height { get; set; }

		/// <summary>
		/// Image crop offset in pixels.
		/// </summary>
		public SettingsEntryMinMaxValueVM<Int64> OffsetX { get; set; }

		/// <summary>
		/// Image crop offset in pixels.
		/// </summary>
		public SettingsEntryMinMaxValueVM<Int64> OffsetY { get; set; }

		/// <summary>
		/// This command starts saving the current group of settings.
		/// </summary>
		public Task Save()
		{
			// Saves nothing and returns an already finished task.
			return Task.CompletedTask;
		}
	}
}
