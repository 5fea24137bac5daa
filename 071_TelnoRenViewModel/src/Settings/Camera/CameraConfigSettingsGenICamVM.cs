/*
 * Builds one settings entry view model for each GenICam camera feature and exposes them, typed as
 * generic bool, long, double and enumeration entries, for a settings screen. Every entry is made
 * by the Create helpers, and all of them share the single configurator taken from the video device
 * in the constructor. The hardware settings level is stored in GuiSettings and decides, through
 * IsGuruMode, whether exposure maxima are capped. Changing that level saves it and makes the five
 * exposure entries recompute their maximum. Save and the reset command both stop the device before
 * they touch the camera, and they report the errors they catch through the message dialog service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.GenICam;
using IVideoSourceConfiguratorGenICam = MelraLin.Video.GenICam.IVideoSourceConfiguratorGenICam;
using MelraLin.WpfFramework;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// Implements IDisposable because each owned entry is disposable; once Dispose has run, Save and
/// the reset command return without touching the camera.
/// </summary>
public sealed class CameraConfigSettingsGenICamVM : ReactiveObject, ICameraSettingsEntryGenICamVM, IDisposable
{
    /// <summary>
    /// Upper bound applied to exposure maxima by GetExposureMaxOverride whenever the level is below
    /// Guru; GetExposureMaxOverrideLong repeats the same value as a literal, so both must be
    /// changed together.
    /// </summary>
    private const double SafeExposureLimitUs = 10000.0;

    private readonly IVideoDevice _videoDevice;

    /// <summary>
    /// Obtained in the constructor by casting the device's config and passed to every entry, so all
    /// entries read and write through this one object; Save and reset also act on it directly.
    /// </summary>
    private readonly IVideoSourceConfiguratorGenICam _videoSourceConfigurator;

    /// <summary>
    /// Holds the hardware settings level that backs CameraSettingsMode; the setter writes the level
    /// here and calls Save on this object.
    /// </summary>
    private readonly GuiSettings _guiSettings;

    /// <summary>
    /// Set in the finally block of Dispose; Save and ResetSettingsInternal check it and return
    /// early once it is true.
    /// </summary>
    private bool _isDisposed;

    private readonly IMessageDialogService _messageDialogService;

    private readonly SettingsEntryGenICamIntegerVM _deviceLinkThroughputLimit;

    private readonly SettingsEntryGenICamEnumVM _deviceType;

    private readonly SettingsEntryGenICamFloatVM _exposureTargetGreyValue;

    private readonly SettingsEntryGenICamEnumVM _exposureTargetGreyValueAutoMode;

    private readonly SettingsEntryGenICamFloatVM _exposureTargetGreyValueLowerLimit;

    private readonly SettingsEntryGenICamFloatVM _exposureTargetGreyValueUpperLimit;

    private readonly SettingsEntryGenICamFloatVM _gamma;

    private readonly SettingsEntryGenICamBoolVM _gammaEnabled;

    private readonly SettingsEntryGenICamIntegerVM _gevDeviceLinkSpeed;

    private readonly SettingsEntryGenICamIntegerVM _gevPacketSize;

    private readonly SettingsEntryGenICamEnumVM _u3VDeviceCurrentSpeedUSB;

    private readonly SettingsEntryGenICamFloatVM _whiteBalanceRatioFloat;

    /// <summary>
    /// The float black-level entry and the integer entry below are both built on the BlackLevel
    /// setting name, and both are exposed as properties.
    /// </summary>
    private readonly SettingsEntryGenICamFloatVM _blackLevelFloat;

    private readonly SettingsEntryGenICamIntegerVM _blackLevelLong;

    /// <summary>
    /// Shares the BalanceRatio setting name with the float ratio entry, so both an integer and a
    /// float view of the ratio exist.
    /// </summary>
    private readonly SettingsEntryGenICamIntegerVM _whiteBalanceRatioLong;

    private readonly SettingsEntryGenICamBoolVM _blackLevelEnabled;

    private readonly SettingsEntryGenICamFloatVM _exposureAutoLowerLimitValueFloat;

    private readonly SettingsEntryGenICamFloatVM _exposureAutoUpperLimitValueFloat;

    /// <summary>
    /// The integer auto-exposure limit entries use the same setting names as the float ones above,
    /// and each gets the exposure cap that matches its numeric type.
    /// </summary>
    private readonly SettingsEntryGenICamIntegerVM _exposureAutoLowerLimitValueInteger;

    private readonly SettingsEntryGenICamIntegerVM _exposureAutoUpperLimitValueInteger;

    private readonly SettingsEntryGenICamEnumVM _exposureAutoCompensationMode;

    private readonly SettingsEntryGenICamFloatVM _exposureAutoCompensationValue;

    private readonly SettingsEntryGenICamEnumVM _exposureMode;

    private readonly SettingsEntryGenICamFloatVM _exposureValue;

    private readonly SettingsEntryGenICamBoolVM _frameRateMode;

    private readonly SettingsEntryGenICamEnumVM _frameRateAutoMode;

    private readonly SettingsEntryGenICamFloatVM _frameRateValue;

    private readonly SettingsEntryGenICamFloatVM _gainAutoLowerLimit;

    private readonly SettingsEntryGenICamFloatVM _gainAutoUpperLimit;

    private readonly SettingsEntryGenICamIntegerVM _gainAutoTargetBrightness;

    private readonly SettingsEntryGenICamEnumVM _gainMode;

    private readonly SettingsEntryGenICamFloatVM _gainValue;

    private readonly SettingsEntryGenICamIntegerVM _height;

    private readonly SettingsEntryGenICamIntegerVM _offsetX;

    private readonly SettingsEntryGenICamIntegerVM _offsetY;

    private readonly SettingsEntryGenICamFloatVM _whiteBalanceAutoDamping;

    private readonly SettingsEntryGenICamFloatVM _whiteBalanceAutoLowerLimit;

    private readonly SettingsEntryGenICamEnumVM _whiteBalanceAutoProfile;

    private readonly SettingsEntryGenICamFloatVM _whiteBalanceAutoUpperLimit;

    private readonly SettingsEntryGenICamEnumVM _whiteBalanceMode;

    private readonly SettingsEntryGenICamIntegerVM _width;

    private readonly SettingsEntryGenICamFloatVM _resultingFrameRate;

    private readonly SettingsEntryGenICamIntegerVM _gevSCPD;

    private readonly SettingsEntryGenICamEnumVM _whiteBalanceRatioSelector;

    public SettingsEntryBoolVM BlackLevelEnabled => _blackLevelEnabled;

    public SettingsEntryLongVM BlackLevelLong => _blackLevelLong;

    public SettingsEntryEnumerationVM DeviceCurrentSpeedUSB => _u3VDeviceCurrentSpeedUSB;

    public SettingsEntryLongVM DeviceLinkSpeed => _gevDeviceLinkSpeed;

    public SettingsEntryLongVM DeviceLinkThroughputLimit => _deviceLinkThroughputLimit;

    public SettingsEntryEnumerationVM DeviceType => _deviceType;

    public SettingsEntryEnumerationVM ExposureAutoCompensationMode => _exposureAutoCompensationMode;

    public SettingsEntryDoubleVM ExposureAutoCompensationValue => _exposureAutoCompensationValue;

    public SettingsEntryEnumerationVM ExposureMode => _exposureMode;

    public SettingsEntryDoubleVM ExposureTargetGrayValueLowerLimit => _exposureTargetGreyValueLowerLimit;

    public SettingsEntryDoubleVM ExposureTargetGrayValueUpperLimit => _exposureTargetGreyValueUpperLimit;

    public SettingsEntryDoubleVM ExposureTargetGreyValue => _exposureTargetGreyValue;

    public SettingsEntryEnumerationVM ExposureTargetGreyValueAutoMode => _exposureTargetGreyValueAutoMode;

    public SettingsEntryDoubleVM ExposureValue => _exposureValue;

    public SettingsEntryEnumerationVM FrameRateAutoMode => _frameRateAutoMode;

    public SettingsEntryBoolVM FrameRateMode => _frameRateMode;

    public SettingsEntryDoubleVM FrameRateValue => _frameRateValue;

    public SettingsEntryDoubleVM ResultingFrameRateValue => _resultingFrameRate;

    public SettingsEntryDoubleVM GainAutoLowerLimit => _gainAutoLowerLimit;

    public SettingsEntryDoubleVM GainAutoUpperLimit => _gainAutoUpperLimit;

    public SettingsEntryLongVM GainAutoTargetBrightness => _gainAutoTargetBrightness;

    public SettingsEntryEnumerationVM GainMode => _gainMode;

    public SettingsEntryDoubleVM GainValue => _gainValue;

    public SettingsEntryDoubleVM Gamma => _gamma;

    public SettingsEntryBoolVM GammaEnabled => _gammaEnabled;

    public SettingsEntryLongVM GevPacketSize => _gevPacketSize;

    public SettingsEntryLongVM GevSCPD => _gevSCPD;

    public SettingsEntryLongVM Height => _height;

    public SettingsEntryLongVM OffsetX => _offsetX;

    public SettingsEntryLongVM OffsetY => _offsetY;

    public ICommand ResetSettings { get; }

    /// <summary>
    /// Reads and writes the level kept in GuiSettings rather than a field here, so the choice is
    /// saved with the GUI settings.
    /// </summary>
    public CameraHardwareSettingsLevel CameraSettingsMode
    {
        get
        {
            return _guiSettings.CameraHardwareSettingsViewMode;
        }
        set
        {
            // Only a real change saves and notifies; assigning the current level again does
            // nothing.
            if (_guiSettings.CameraHardwareSettingsViewMode != value)
            {
                _guiSettings.CameraHardwareSettingsViewMode = value;
                _guiSettings.Save();
                // IsAdvancedOrHigher and IsGuruMode are computed from this property and have no
                // backing field, so they need their own change notifications here.
                this.RaisePropertyChanged("CameraSettingsMode");
                this.RaisePropertyChanged("IsAdvancedOrHigher");
                this.RaisePropertyChanged("IsGuruMode");
                // Must run after the new level is stored, because the exposure override functions
                // read IsGuruMode when they are called. Example: leaving Guru mode turns a 30000
                // hardware maximum into 10000 on this refresh.
                RefreshExposureMaxOverrides();
            }
        }
    }

    /// <summary>
    /// Asks each of the five exposure entries that use the mode-dependent cap to evaluate its
    /// MaxOverrideFunc again. The frame-rate entry is not refreshed here, because its cap does not
    /// depend on the level.
    /// </summary>
    private void RefreshExposureMaxOverrides()
    {
        _exposureValue.RefreshMaxOverride();
        _exposureAutoLowerLimitValueFloat.RefreshMaxOverride();
        _exposureAutoUpperLimitValueFloat.RefreshMaxOverride();
        _exposureAutoLowerLimitValueInteger.RefreshMaxOverride();
        _exposureAutoUpperLimitValueInteger.RefreshMaxOverride();
    }

    /// <summary>
    /// Relies on the numeric order of CameraHardwareSettingsLevel, so Advanced and every level
    /// above it count.
    /// </summary>
    public bool IsAdvancedOrHigher => CameraSettingsMode >= CameraHardwareSettingsLevel.Advanced;

    public bool IsGuruMode => CameraSettingsMode == CameraHardwareSettingsLevel.Guru;

    public SettingsEntryDoubleVM WhiteBalanceAutoDamping => _whiteBalanceAutoDamping;

    public SettingsEntryDoubleVM WhiteBalanceAutoLowerLimit => _whiteBalanceAutoLowerLimit;

    public SettingsEntryEnumerationVM WhiteBalanceAutoProfile => _whiteBalanceAutoProfile;

    public SettingsEntryDoubleVM WhiteBalanceAutoUpperLimit => _whiteBalanceAutoUpperLimit;

    public SettingsEntryEnumerationVM WhiteBalanceMode => _whiteBalanceMode;

    public SettingsEntryEnumerationVM WhiteBalanceRatioSelector => _whiteBalanceRatioSelector;

    public SettingsEntryDoubleVM WhiteBalanceRatioFloat => _whiteBalanceRatioFloat;

    public SettingsEntryLongVM Width => _width;

    /// <summary>
    /// Throws ArgumentNullException for a null device or null settings. The direct cast throws
    /// InvalidCastException if GetConfig returns an object that does not implement the GenICam
    /// configurator interface.
    /// </summary>
    public CameraConfigSettingsGenICamVM(IVideoDevice videoDevice, GuiSettings guiSettings, IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        _videoDevice = videoDevice ?? throw new ArgumentNullException("videoDevice");
        _guiSettings = guiSettings ?? throw new ArgumentNullException("guiSettings");
        _videoSourceConfigurator = (IVideoSourceConfiguratorGenICam)videoDevice.GetConfig();
        _frameRateValue = CreateFloat("Frame rate (requested)", "AcquisitionFrameRate");
        // Caps the requested frame-rate maximum at 10000 at every settings level. Because it is
        // written as !(v > 10000), 5000 returns 5000, 20000 returns 10000, and NaN passes through
        // unchanged.
        _frameRateValue.MaxOverrideFunc = (double v) => 
        {
            if (!(v > 10000.0))
            {
                return v;
            }
            return 10000.0;
        };
        _resultingFrameRate = CreateFloat("Frame rate (actual)", "ResultingFrameRate", "AcquisitionResultingFrameRate");
        _frameRateMode = CreateBool("Frame rate control enable", "AcquisitionFrameRateEnable", "AcquisitionFrameRateEnabled");
        _frameRateAutoMode = CreateEnum("Frame Rate auto", "AcquisitionFrameRateAuto", "FrameRateAuto");
        _exposureValue = CreateFloat(null, "ExposureTime");
        _exposureValue.MaxOverrideFunc = GetExposureMaxOverride;
        _exposureMode = CreateEnum("Auto mode", "ExposureAuto");
        _exposureTargetGreyValueAutoMode = CreateEnum(null, "AutoExposureTargetGreyValueAuto");
        _exposureTargetGreyValue = CreateFloat(null, "AutoExposureTargetGreyValue");
        _exposureTargetGreyValueLowerLimit = CreateFloat(null, "AutoExposureGreyValueLowerLimit");
        _exposureTargetGreyValueUpperLimit = CreateFloat(null, "AutoExposureGreyValueUpperLimit");
        _exposureAutoCompensationMode = CreateEnum("Auto compensation mode", "pgrExposureCompensationAuto");
        _exposureAutoCompensationValue = CreateFloat("Compensation", "pgrExposureCompensation");
        // Each exposure limit entry gets GetExposureMaxOverride right after creation, so the
        // refresh at the end of the constructor sees all of them.
        _exposureAutoLowerLimitValueFloat = CreateFloat("Lower limit", "AutoExposureTimeLowerLimit", "AutoExposureExposureTimeLowerLimit");
        _exposureAutoLowerLimitValueFloat.MaxOverrideFunc = GetExposureMaxOverride;
        _exposureAutoUpperLimitValueFloat = CreateFloat("Upper limit", "AutoExposureTimeUpperLimit", "AutoExposureExposureTimeUpperLimit");
        _exposureAutoUpperLimitValueFloat.MaxOverrideFunc = GetExposureMaxOverride;
        _exposureAutoLowerLimitValueInteger = CreateInteger("Lower limit", "AutoExposureTimeLowerLimit", "AutoExposureExposureTimeLowerLimit");
        _exposureAutoLowerLimitValueInteger.MaxOverrideFunc = GetExposureMaxOverrideLong;
        _exposureAutoUpperLimitValueInteger = CreateInteger("Upper limit", "AutoExposureTimeUpperLimit", "AutoExposureExposureTimeUpperLimit");
        _exposureAutoUpperLimitValueInteger.MaxOverrideFunc = GetExposureMaxOverrideLong;
        _gainValue = CreateFloat(null, "Gain");
        // F2 is the standard .NET fixed-point format string with two decimals, so 3.14159 would be
        // formatted as 3.14.
        _gainValue.FormatString = "F2";
        _gainMode = CreateEnum("Auto mode", "GainAuto");
        _gainAutoLowerLimit = CreateFloat("Lower limit", "AutoExposureGainLowerLimit", "AutoGainLowerLimit");
        _gainAutoLowerLimit.FormatString = "F2";
        _gainAutoUpperLimit = CreateFloat("Upper limit", "AutoExposureGainUpperLimit", "AutoGainUpperLimit");
        _gainAutoUpperLimit.FormatString = "F2";
        _gainAutoTargetBrightness = CreateInteger("Target brightness", "Brightness");
        _gamma = CreateFloat(null, "Gamma");
        _gamma.FormatString = "F2";
        _gammaEnabled = CreateBool("Enable gamma", "GammaEnabled", "GammaEnable");
        _blackLevelLong = CreateInteger(null, "BlackLevel");
        _blackLevelFloat = CreateFloat(null, "BlackLevel");
        _blackLevelEnabled = CreateBool("Enable black level", "BlackLevelEnabled");
        _whiteBalanceMode = CreateEnum("Auto mode", "BalanceWhiteAuto");
        _whiteBalanceRatioSelector = CreateEnum("Ratio selector", "BalanceRatioSelector");
        _whiteBalanceRatioLong = CreateInteger("Ratio", "BalanceRatio");
        _whiteBalanceRatioFloat = CreateFloat("Ratio", "BalanceRatio");
        _whiteBalanceAutoProfile = CreateEnum("Profile", "BalanceWhiteAutoProfile");
        _whiteBalanceAutoLowerLimit = CreateFloat("Lower limit", "BalanceWhiteAutoLowerLimit");
        _whiteBalanceAutoUpperLimit = CreateFloat("Upper limit", "BalanceWhiteAutoUpperLimit");
        _whiteBalanceAutoDamping = CreateFloat("Damping", "BalanceWhiteAutoDamping");
        _width = CreateInteger(null, "Width");
        _height = CreateInteger(null, "Height");
        _offsetX = CreateInteger(null, "OffsetX");
        _offsetY = CreateInteger(null, "OffsetY");
        _deviceLinkThroughputLimit = CreateInteger(null, "DeviceLinkThroughputLimit");
        _gevPacketSize = CreateInteger(null, "GevSCPSPacketSize");
        _gevSCPD = CreateInteger(null, "GevSCPD");
        _u3VDeviceCurrentSpeedUSB = CreateEnum(null, "USBSpeedMode", "U3VCurrentSpeed");
        _gevDeviceLinkSpeed = CreateInteger(null, "DeviceLinkSpeed");
        _deviceType = CreateEnum(null, "DeviceType");
        // ReactiveCommand.Create takes a synchronous action, so the command finishes as soon as
        // ResetSettingsInternal reaches an await that does not complete at once; the stop and
        // reset go on after that.
        ResetSettings = ReactiveCommand.Create(ResetSettingsInternal);
        // Runs last because every exposure entry's MaxOverrideFunc must already be assigned;
        // calling it earlier would dereference fields that are still null.
        RefreshExposureMaxOverrides();
    }

    /// <summary>
    /// Because _isDisposed is set in finally, a repeated call returns at once even if an entry's
    /// Dispose threw; in that case the entries after the one that threw are not disposed.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _resultingFrameRate.Dispose();
            _exposureTargetGreyValue.Dispose();
            _exposureTargetGreyValueAutoMode.Dispose();
            _exposureTargetGreyValueLowerLimit.Dispose();
            _exposureTargetGreyValueUpperLimit.Dispose();
            _blackLevelFloat.Dispose();
            _blackLevelLong.Dispose();
            _blackLevelEnabled.Dispose();
            _gamma.Dispose();
            _gammaEnabled.Dispose();
            _exposureMode?.Dispose();
            _frameRateMode?.Dispose();
            _frameRateAutoMode?.Dispose();
            _exposureValue?.Dispose();
            _exposureAutoLowerLimitValueInteger?.Dispose();
            _exposureAutoUpperLimitValueInteger?.Dispose();
            _exposureAutoLowerLimitValueFloat?.Dispose();
            _exposureAutoUpperLimitValueFloat?.Dispose();
            _exposureAutoCompensationMode?.Dispose();
            _exposureAutoCompensationValue?.Dispose();
            _frameRateValue?.Dispose();
            _gainMode?.Dispose();
            _gainValue?.Dispose();
            _gainAutoLowerLimit?.Dispose();
            _gainAutoUpperLimit?.Dispose();
            _gainAutoTargetBrightness?.Dispose();
            _whiteBalanceAutoProfile?.Dispose();
            _whiteBalanceRatioSelector?.Dispose();
            _whiteBalanceMode?.Dispose();
            _whiteBalanceRatioLong?.Dispose();
            _whiteBalanceRatioFloat?.Dispose();
            _whiteBalanceAutoDamping?.Dispose();
            _whiteBalanceAutoLowerLimit?.Dispose();
            _whiteBalanceAutoUpperLimit?.Dispose();
            _width?.Dispose();
            _height?.Dispose();
            _offsetX?.Dispose();
            _offsetY?.Dispose();
            _deviceLinkThroughputLimit?.Dispose();
            _gevPacketSize?.Dispose();
            _gevSCPD?.Dispose();
            _u3VDeviceCurrentSpeedUSB?.Dispose();
            _gevDeviceLinkSpeed?.Dispose();
            _deviceType?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Stops acquisition before SaveToCamera so the write happens with the device stopped. Only
    /// VideoException is caught and shown together with the video source name; any other exception
    /// reaches the awaiting caller. After Dispose it returns a completed task without saving.
    /// </summary>
    public async Task Save()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            await _videoDevice.StopAsync();
            _videoSourceConfigurator.SaveToCamera();
        }
        catch (VideoException)
        {
            _messageDialogService.ShowErrorDialog("Failed to save settings to camera", "An error occurred when writing settings to camera:\n" + _videoDevice.VideoSource.Name);
        }
    }

    /// <summary>
    /// The four Create helpers differ only in the entry type they build; each passes the shared
    /// configurator, the display-name override, which may be null, and the setting-name array
    /// through unchanged.
    /// </summary>
    private SettingsEntryGenICamBoolVM CreateBool(string displayNameOverride, params string[] settingNames)
    {
        return new SettingsEntryGenICamBoolVM(_videoSourceConfigurator, displayNameOverride, settingNames);
    }

    private SettingsEntryGenICamEnumVM CreateEnum(string displayNameOverride, params string[] settingNames)
    {
        return new SettingsEntryGenICamEnumVM(_videoSourceConfigurator, displayNameOverride, settingNames);
    }

    private SettingsEntryGenICamFloatVM CreateFloat(string displayNameOverride, params string[] settingNames)
    {
        return new SettingsEntryGenICamFloatVM(_videoSourceConfigurator, displayNameOverride, settingNames);
    }

    private SettingsEntryGenICamIntegerVM CreateInteger(string displayNameOverride, params string[] settingNames)
    {
        return new SettingsEntryGenICamIntegerVM(_videoSourceConfigurator, displayNameOverride, settingNames);
    }

    /// <summary>
    /// Outside Guru mode this returns the smaller of the hardware maximum and the safe limit, so
    /// 25000 gives 10000 and 8000 gives 8000. In Guru mode the hardware value is returned as it is.
    /// </summary>
    private double GetExposureMaxOverride(double hardwareMax)
    {
        if (!IsGuruMode)
        {
            return Math.Min(hardwareMax, SafeExposureLimitUs);
        }
        return hardwareMax;
    }

    /// <summary>
    /// Long counterpart used by the integer exposure-limit entries; it applies the same 10000 cap,
    /// written as a literal.
    /// </summary>
    private long GetExposureMaxOverrideLong(long hardwareMax)
    {
        if (!IsGuruMode)
        {
            return Math.Min(hardwareMax, 10000L);
        }
        return hardwareMax;
    }

    /// <summary>
    /// Declared async void so that it fits the Action overload of ReactiveCommand.Create. A caller
    /// cannot observe exceptions from an async void method, so every exception is caught here and
    /// shown as a generic dialog. Like Save, it stops the device before calling ResetSettings on
    /// the configurator.
    /// </summary>
    private async void ResetSettingsInternal()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            await _videoDevice.StopAsync();
            _videoSourceConfigurator.ResetSettings();
        }
        catch (Exception)
        {
            _messageDialogService.ShowErrorDialog("Failed to reset settings due to unknown error", "Failed to reset setting");
        }
    }

    /// <summary>
    /// Exposes the float black-level entry next to BlackLevelLong; both are backed by the
    /// BlackLevel setting name.
    /// </summary>
    public SettingsEntryDoubleVM BlackLevelFloat => _blackLevelFloat;

    public SettingsEntryDoubleVM ExposureAutoLowerLimitValueFloat => _exposureAutoLowerLimitValueFloat;

    public SettingsEntryDoubleVM ExposureAutoUpperLimitValueFloat => _exposureAutoUpperLimitValueFloat;

    /// <summary>
    /// The integer views of the auto-exposure limits, each capped by GetExposureMaxOverrideLong and
    /// refreshed whenever the level changes.
    /// </summary>
    public SettingsEntryLongVM ExposureAutoLowerLimitValueLong => _exposureAutoLowerLimitValueInteger;

    public SettingsEntryLongVM ExposureAutoUpperLimitValueLong => _exposureAutoUpperLimitValueInteger;

    public SettingsEntryLongVM WhiteBalanceRatioLong => _whiteBalanceRatioLong;
}
