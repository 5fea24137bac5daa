/*
 * Presents a Spinnaker camera's configuration as a set of bindable settings entries, each built
 * around one shared configurator taken from the video device. The constructor fetches that
 * configurator first and then creates one entry per camera feature, passing each a label override
 * and one or more setting names through small factory helpers. Read-only properties hand the
 * entries to the view through their more general entry types. Save and the reset command both stop
 * the device before they touch the configurator. Dispose releases the entries once and is guarded
 * by a flag.
 */
using System;
using System.Windows.Input;
using MelraLin.Video.Core;
using MelraLin.Video.Spinnaker;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    /// <summary>
    /// Every entry receives the same _videoSourceConfigurator instance, so Save and ResetSettings
    /// act on the configurator that all of these entries were built with.
    /// </summary>
    public class CameraConfigSettingsSpinnakerVM : ReactiveObject, ICameraSettingsEntrySpinnakerConfigVM, IDisposable
    {
        private readonly IVideoDevice _videoDevice;
        private readonly SettingsEntryListSpinnakerVM _exposureAutoCompensationMode;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _exposureAutoCompensationValue;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _exposureAutoLowerLimitValue;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _exposureAutoUpperLimitValue;
        private readonly SettingsEntryListSpinnakerVM _exposureMode;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _exposureValue;
        private readonly SettingsEntryBoolValueSpinnakerVM _frameRateMode;
        private readonly SettingsEntryListSpinnakerVM _frameRateAutoMode;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _frameRateValue;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _gainAutoLowerLimit;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _gainAutoUpperLimit;
        private readonly SettingsEntryListSpinnakerVM _gainMode;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _gainValue;
        private readonly SettingsEntryMinMaxValueLongSpinnakerVM _height;
        private readonly SettingsEntryMinMaxValueLongSpinnakerVM _offsetX;
        private readonly SettingsEntryMinMaxValueLongSpinnakerVM _offsetY;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _whiteBalanceAutoDamping;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _whiteBalanceAutoLowerLimit;
        private readonly SettingsEntryListSpinnakerVM _whiteBalanceAutoProfile;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _whiteBalanceAutoUpperLimit;
        private readonly SettingsEntryListSpinnakerVM _whiteBalanceMode;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _whiteBalanceRatio;
        private readonly SettingsEntryMinMaxValueLongSpinnakerVM _width;
        /// <summary>
        /// Set in the finally block of Dispose, so later calls return at once even when an entry's
        /// Dispose threw partway through.
        /// </summary>
        private bool _isDisposed;
        private readonly VideoSourceConfiguratorSpinnaker _videoSourceConfigurator;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _gamma;
        private readonly SettingsEntryBoolValueSpinnakerVM _gammaEnabled;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _blackLevel;
        private readonly SettingsEntryBoolValueSpinnakerVM _blackLevelEnabled;
        private readonly ICommand _resetSettings;
        private readonly SettingsEntryMinMaxValueLongSpinnakerVM _deviceLinkThroughputLimit;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _exposureTargetGreyValueUpperLimit;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _exposureTargetGreyValueLowerLimit;
        private readonly SettingsEntryMinMaxValueDoubleSpinnakerVM _exposureTargetGreyValue;
        private readonly SettingsEntryListSpinnakerVM _exposureTargetGreyValueAutoMode;
        private readonly SettingsEntryMinMaxValueLongSpinnakerVM _gevPacketSize;


        /// <summary>
        /// Throws ArgumentNullException when either argument is null. videoSource is checked first,
        /// so when both are null the exception names videoSource.
        /// </summary>
        public CameraConfigSettingsSpinnakerVM(IVideoDevice videoDevice, VideoSourceSpinnaker videoSource)
        {
            if (videoSource == null)
            {
                throw new ArgumentNullException(nameof(videoSource));
            }

            _videoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));

            // This cast throws InvalidCastException if the device returns any other configurator
            // type. It must run before the Create* calls, because each helper reads
            // _videoSourceConfigurator and would otherwise pass null to every entry.
            _videoSourceConfigurator = (VideoSourceConfiguratorSpinnaker)videoDevice.GetConfig();

            // Each call is a (display name, setting names...) pair. For example, the frame rate
            // enable entry gets the label "Frame rate control enable" and two setting names, both
            // delivered to the entry in one params array.
            _frameRateValue = CreateDouble("Frame rate", "AcquisitionFrameRate");
            _frameRateMode = CreateBool("Frame rate control enable", "AcquisitionFrameRateEnable", "AcquisitionFrameRateEnabled");
            _frameRateAutoMode = CreateList("Frame Rate auto", "AcquisitionFrameRateAuto", "FrameRateAuto");

            // A null display name passes no label override, so the entry gets only the setting
            // name.
            _exposureValue = CreateDouble(null, "ExposureTime");
            // Set right after creation, before the entry is exposed through any property. The same
            // value 10000 is set again on the auto exposure upper limit below, so those two
            // entries share the override.
            _exposureValue.MaxOverride = 10000;
            _exposureMode = CreateList("Auto mode", "ExposureAuto");

            _exposureTargetGreyValueAutoMode = CreateList(null, "AutoExposureTargetGreyValueAuto");
            _exposureTargetGreyValue = CreateDouble(null, "AutoExposureTargetGreyValue");
            _exposureTargetGreyValueLowerLimit = CreateDouble(null, "AutoExposureGreyValueLowerLimit");
            _exposureTargetGreyValueUpperLimit = CreateDouble(null, "AutoExposureGreyValueUpperLimit");

            // The compensation pair and the two exposure-time limits are created the same way. The
            // limits each receive two alternative setting names.
            _exposureAutoCompensationMode = CreateList("Auto compensation mode", "pgrExposureCompensationAuto");
            _exposureAutoCompensationValue = CreateDouble("Compensation", "pgrExposureCompensation");
            _exposureAutoLowerLimitValue = CreateDouble("Lower limit", "AutoExposureTimeLowerLimit", "AutoExposureExposureTimeLowerLimit");
            _exposureAutoUpperLimitValue = CreateDouble("Upper limit", "AutoExposureTimeUpperLimit", "AutoExposureExposureTimeUpperLimit");
            _exposureAutoUpperLimitValue.MaxOverride = 10000;
            
            _gainValue = CreateDouble(null, "Gain");

            _gainMode = CreateList("Auto mode", "GainAuto");
            _gainAutoLowerLimit = CreateDouble("Lower limit", "AutoExposureGainLowerLimit");
            _gainAutoUpperLimit = CreateDouble("Upper limit", "AutoExposureGainUpperLimit");

            _gamma = CreateDouble(null, "Gamma");
            _gammaEnabled = CreateBool("Enable gamma", "GammaEnabled");

            _blackLevel = CreateDouble(null, "BlackLevel");
            _blackLevelEnabled = CreateBool("Enable black level", "BlackLevelEnabled");

            _whiteBalanceMode = CreateList("Auto mode", "BalanceWhiteAuto");
            _whiteBalanceRatio = CreateDouble("Ratio", "BalanceRatio");
            _whiteBalanceAutoProfile = CreateList("Profile", "BalanceWhiteAutoProfile");
            _whiteBalanceAutoLowerLimit = CreateDouble("Lower limit", "BalanceWhiteAutoLowerLimit");
            _whiteBalanceAutoUpperLimit = CreateDouble("Upper limit", "BalanceWhiteAutoUpperLimit");
            _whiteBalanceAutoDamping = CreateDouble("Damping", "BalanceWhiteAutoDamping");

            // The image geometry and link entries hold long values, while the exposure, gain and
            // colour entries above hold doubles.
            _width = CreateLong(null, "Width");
            _height = CreateLong(null, "Height");
            _offsetX = CreateLong(null, "OffsetX");
            _offsetY = CreateLong(null, "OffsetY");
            _deviceLinkThroughputLimit = CreateLong(null, "DeviceLinkThroughputLimit");

            _gevPacketSize = CreateLong(null, "GevSCPSPacketSize");

            // DelegateCommand wraps an async void method, so running the command returns at the
            // first await. Any later failure is reported only through the dialog inside that
            // method.
            _resetSettings = new DelegateCommand(ResetSettingsInternal);
        }

        /// <summary>
        /// The four factory helpers differ only in the entry type they build. Each passes the
        /// shared configurator, the optional label and the setting names, and params lets callers
        /// list names without building an array.
        /// </summary>
        private SettingsEntryListSpinnakerVM CreateList(string displayNameOverride, params String[] settingNames)
        {
            return new SettingsEntryListSpinnakerVM(_videoSourceConfigurator, displayNameOverride, settingNames);
        }

        private SettingsEntryBoolValueSpinnakerVM CreateBool(string displayNameOverride, params String[] settingNames)
        {
            return new SettingsEntryBoolValueSpinnakerVM(_videoSourceConfigurator, displayNameOverride, settingNames);
        }

        private SettingsEntryMinMaxValueLongSpinnakerVM CreateLong(string displayNameOverride, params String[] settingNames)
        {
            return new SettingsEntryMinMaxValueLongSpinnakerVM(_videoSourceConfigurator, displayNameOverride, settingNames);
        }

        private SettingsEntryMinMaxValueDoubleSpinnakerVM CreateDouble(string displayNameOverride, params String[] settingNames)
        {
            return new SettingsEntryMinMaxValueDoubleSpinnakerVM(_videoSourceConfigurator, displayNameOverride, settingNames);
        }

        /// <summary>
        /// The method is async void, so no caller can observe its exceptions. The try/catch
        /// therefore covers both the device stop and the reset, and any exception type ends in the
        /// same generic error dialog. The reset runs only after StopAsync has completed
        /// successfully.
        /// </summary>
        private async void ResetSettingsInternal()
        {
            try
            {
                await _videoDevice.StopAsync();
                _videoSourceConfigurator.ResetSettings();
            }
            catch (Exception)
            {
                MessageDialog.Current.ShowErrorDialog("Failed to reset settings due to unknown error", "Failed to reset setting");
            }
        }

        /// <summary>
        /// Each property returns the field's concrete Spinnaker entry typed as its base entry
        /// class. Bindings see only the list, min/max or bool surface, and the same instance is
        /// returned on every read.
        /// </summary>
        public SettingsEntryListValueVM<string> ExposureAutoCompensationMode => _exposureAutoCompensationMode;
        public SettingsEntryMinMaxValueVM<double> ExposureAutoCompensationValue => _exposureAutoCompensationValue;
        public SettingsEntryMinMaxValueVM<double> ExposureAutoLowerLimitValue => _exposureAutoLowerLimitValue;
        public SettingsEntryMinMaxValueVM<double> ExposureAutoUpperLimitValue => _exposureAutoUpperLimitValue;
        public SettingsEntryListValueVM<string> ExposureTargetGreyValueAutoMode => _exposureTargetGreyValueAutoMode;
        public SettingsEntryMinMaxValueVM<double> ExposureTargetGreyValue => _exposureTargetGreyValue;
        public SettingsEntryMinMaxValueVM<double> ExposureTargetGrayValueLowerLimit => _exposureTargetGreyValueLowerLimit;
        public SettingsEntryMinMaxValueVM<double> ExposureTargetGrayValueUpperLimit => _exposureTargetGreyValueUpperLimit;
        public SettingsEntryListValueVM<string> ExposureMode => _exposureMode;
        public SettingsEntryMinMaxValueVM<double> ExposureValue => _exposureValue;
        /// <summary>
        /// FrameRateMode exposes the entry that was created with CreateBool, not a list entry,
        /// unlike the other *Mode properties.
        /// </summary>
        public SettingsEntryBoolValueVM FrameRateMode => _frameRateMode;
        public SettingsEntryListValueVM<string> FrameRateAutoMode => _frameRateAutoMode;
        public SettingsEntryMinMaxValueVM<double> FrameRateValue => _frameRateValue;
        public SettingsEntryMinMaxValueVM<double> GainAutoLowerLimit => _gainAutoLowerLimit;
        public SettingsEntryMinMaxValueVM<double> GainAutoUpperLimit => _gainAutoUpperLimit;
        public SettingsEntryListValueVM<string> GainMode => _gainMode;
        public SettingsEntryMinMaxValueVM<double> GainValue => _gainValue;
        public SettingsEntryMinMaxValueVM<double> Gamma => _gamma;
        public SettingsEntryBoolValueVM GammaEnabled => _gammaEnabled;
        public SettingsEntryMinMaxValueVM<double> BlackLevel => _blackLevel;
        public SettingsEntryBoolValueVM BlackLevelEnabled => _blackLevelEnabled;
        public SettingsEntryMinMaxValueVM<long> Height => _height;
        public SettingsEntryMinMaxValueVM<long> OffsetX => _offsetX;
        public SettingsEntryMinMaxValueVM<long> OffsetY => _offsetY;
        public SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoDamping => _whiteBalanceAutoDamping;
        public SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoLowerLimit => _whiteBalanceAutoLowerLimit;
        public SettingsEntryListValueVM<string> WhiteBalanceAutoProfile => _whiteBalanceAutoProfile;
        public SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoUpperLimit => _whiteBalanceAutoUpperLimit;
        public SettingsEntryListValueVM<string> WhiteBalanceMode => _whiteBalanceMode;
        public SettingsEntryMinMaxValueVM<double> WhiteBalanceRatio => _whiteBalanceRatio;
        public SettingsEntryMinMaxValueVM<long> Width => _width;
        public SettingsEntryMinMaxValueVM<long> DeviceLinkThroughputLimit => _deviceLinkThroughputLimit;
        public SettingsEntryMinMaxValueVM<long> GevPacketSize => _gevPacketSize;
        /// <summary>
        /// ResetSettings is a single command instance, created once in the constructor.
        /// </summary>
        public ICommand ResetSettings => _resetSettings;

        /// <summary>
        /// StopAsync sits outside the try block, so a failure to stop propagates to the awaiting
        /// caller and SaveToCamera is not called. Only a VideoException from SaveToCamera is
        /// caught; it is reported with the video source name, and Save then completes normally. Any
        /// other exception type from SaveToCamera propagates.
        /// </summary>
        public async System.Threading.Tasks.Task Save()
        {
            await _videoDevice.StopAsync();

            try
            {
                _videoSourceConfigurator.SaveToCamera();
            }
            catch (VideoException)
            {
                MessageDialog.Current.ShowErrorDialog("Failed to save settings to camera", $"An error occurred when writing settings to camera:\n{_videoDevice.VideoSource.Name}");
            }
        }

        /// <summary>
        /// Every field is assigned in the constructor, so after a successful construction the first
        /// eight unconditional Dispose calls and the later null-conditional ones behave the same
        /// way.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // If any entry's Dispose throws, the entries after it are not disposed and the
            // exception leaves this method. Because of the finally block, a repeat call does not
            // retry them.
            try
            {
                _exposureTargetGreyValue.Dispose();
                _exposureTargetGreyValueAutoMode.Dispose();
                _exposureTargetGreyValueLowerLimit.Dispose();
                _exposureTargetGreyValueUpperLimit.Dispose();
                _blackLevel.Dispose();
                _blackLevelEnabled.Dispose();
                _gamma.Dispose();
                _gammaEnabled.Dispose();
                _exposureMode?.Dispose();
                _frameRateMode?.Dispose();
                _frameRateAutoMode?.Dispose();
                _exposureValue?.Dispose();
                _exposureAutoLowerLimitValue?.Dispose();
                _exposureAutoUpperLimitValue?.Dispose();
                _exposureAutoCompensationMode?.Dispose();
                _exposureAutoCompensationValue?.Dispose();
                _frameRateValue?.Dispose();
                _gainMode?.Dispose();
                _gainValue?.Dispose();
                _gainAutoLowerLimit?.Dispose();
                _gainAutoUpperLimit?.Dispose();
                _whiteBalanceAutoProfile?.Dispose();
                _whiteBalanceMode?.Dispose();
                _whiteBalanceRatio?.Dispose();
                _whiteBalanceAutoDamping?.Dispose();
                _whiteBalanceAutoLowerLimit?.Dispose();
                _whiteBalanceAutoUpperLimit?.Dispose();
                _width?.Dispose();
                _height?.Dispose();
                _offsetX?.Dispose();
                _offsetY?.Dispose();
                _deviceLinkThroughputLimit?.Dispose();
                _gevPacketSize?.Dispose();
            }
            finally
            {
                // Marking the object disposed in finally makes Dispose run its body at most once
                // per instance, whether it finished or threw.
                _isDisposed = true;
            }
        }
    }
}
