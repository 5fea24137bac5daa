/*
 * Exposes a GenICam camera's settings as one settings-entry view model per camera feature, each
 * bound to the device's configurator by one or more candidate node names. The constructor takes
 * the configurator from the device and passes that one instance to every entry through the four
 * Create helpers. It then adjusts a few entries by capping their maximums or setting a display
 * format. Save and the ResetSettings command both stop the device first, then write or reset
 * through the configurator, and show an error dialog if that fails. Dispose releases every entry
 * field once, and afterwards Save, reset and Dispose do nothing.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.GenICam;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;


#pragma warning disable CS8618 // Non-nullable property must contain a non-null value when exiting constructor. Consider declaring as nullable.
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.
namespace TelnoRen.ViewModel.Settings.Camera
{
  /// <summary>
  /// Implements the camera settings interface by returning its entry fields as their base entry
  /// types. The fields are readonly, so the set of entries is fixed once the constructor finishes.
  /// </summary>
  public sealed class CameraConfigSettingsGenICamVM : ReactiveObject, ICameraSettingsEntryGenICamVM, IDisposable
  {
    /// <summary>
    /// Used by Save and reset to stop acquisition before touching settings. Its VideoSource name
    /// also appears in the save error message.
    /// </summary>
    private readonly IVideoDevice _videoDevice;
    /// <summary>
    /// A single configurator shared by every entry, and the object Save and reset call into. It is
    /// cast from the device's GetConfig result.
    /// </summary>
    private readonly IVideoSourceConfiguratorGenICam _videoSourceConfigurator;
    /// <summary>
    /// Set in Dispose's finally block and checked first by Save, ResetSettingsInternal and Dispose,
    /// so each becomes a no-op after disposal.
    /// </summary>
    private bool _isDisposed;

    // GenICam settings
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
    /// Black level has both a float and an integer entry bound to the same node name "BlackLevel",
    /// so the view gets two typed entries for one feature.
    /// </summary>
    private readonly SettingsEntryGenICamFloatVM? _blackLevelFloat;
    private readonly SettingsEntryGenICamIntegerVM? _blackLevelLong;
    private readonly SettingsEntryGenICamIntegerVM _whiteBalanceRatioLong;
    private readonly SettingsEntryGenICamBoolVM _blackLevelEnabled;

    // pylon settings
    private readonly SettingsEntryGenICamFloatVM? _exposureAutoLowerLimitValueFloat;
    private readonly SettingsEntryGenICamFloatVM? _exposureAutoUpperLimitValueFloat;
    private readonly SettingsEntryGenICamIntegerVM? _exposureAutoLowerLimitValueInteger;
    private readonly SettingsEntryGenICamIntegerVM? _exposureAutoUpperLimitValueInteger;
    private readonly SettingsEntryGenICamEnumVM? _exposureAutoCompensationMode;
    private readonly SettingsEntryGenICamFloatVM? _exposureAutoCompensationValue;
    private readonly SettingsEntryGenICamEnumVM? _exposureMode;
    private readonly SettingsEntryGenICamFloatVM? _exposureValue;
    private readonly SettingsEntryGenICamBoolVM? _frameRateMode;
    private readonly SettingsEntryGenICamEnumVM? _frameRateAutoMode;
    private readonly SettingsEntryGenICamFloatVM? _frameRateValue;
    private readonly SettingsEntryGenICamFloatVM _gainAutoLowerLimit;
    private readonly SettingsEntryGenICamFloatVM _gainAutoUpperLimit;
    private readonly SettingsEntryGenICamEnumVM? _gainMode;
    private readonly SettingsEntryGenICamFloatVM? _gainValue;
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

    /// <summary>
    /// Rejects a null device with ArgumentNullException. GetConfig's result is cast directly, so a
    /// configurator that does not implement IVideoSourceConfiguratorGenICam makes the constructor
    /// throw InvalidCastException before any entry is built.
    /// </summary>
    public CameraConfigSettingsGenICamVM(IVideoDevice? videoDevice)
    {
      _videoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));
      _videoSourceConfigurator = (IVideoSourceConfiguratorGenICam)videoDevice.GetConfig();

      // pylon
      _frameRateValue = CreateFloat("Frame rate (requested)", "AcquisitionFrameRate");
      // Unlike a fixed MaxOverride, this function maps the reported maximum. A value above 10000
      // becomes 10000 and smaller values pass through unchanged, e.g. 25000 gives 10000 and 120
      // stays 120.
      _frameRateValue.MaxOverrideFunc = v => v > 10000d ? 10000d : v;
      // Several names go through params to one entry as alternatives for the same feature. Which
      // name the entry binds to is decided inside the entry type.
      _resultingFrameRate = CreateFloat("Frame rate (actual)", "ResultingFrameRate", "AcquisitionResultingFrameRate");
      _frameRateMode = CreateBool("Frame rate control enable", "AcquisitionFrameRateEnable", "AcquisitionFrameRateEnabled");
      _frameRateAutoMode = CreateEnum("Frame Rate auto", "AcquisitionFrameRateAuto", "FrameRateAuto");

      _exposureValue = CreateFloat(null, "ExposureTime");
      // A fixed cap of 10000 on the exposure entry, whatever maximum the camera reports.
      _exposureValue.MaxOverride = 10000d;
      _exposureMode = CreateEnum("Auto mode", "ExposureAuto");
      _exposureTargetGreyValueAutoMode = CreateEnum(null, "AutoExposureTargetGreyValueAuto");
      _exposureTargetGreyValue = CreateFloat(null, "AutoExposureTargetGreyValue");
      _exposureTargetGreyValueLowerLimit = CreateFloat(null, "AutoExposureGreyValueLowerLimit");
      _exposureTargetGreyValueUpperLimit = CreateFloat(null, "AutoExposureGreyValueUpperLimit");
      _exposureAutoCompensationMode = CreateEnum("Auto compensation mode", "pgrExposureCompensationAuto");
      _exposureAutoCompensationValue = CreateFloat("Compensation", "pgrExposureCompensation");
      _exposureAutoLowerLimitValueFloat = CreateFloat("Lower limit", "AutoExposureTimeLowerLimit", "AutoExposureExposureTimeLowerLimit");
      _exposureAutoUpperLimitValueFloat = CreateFloat("Upper limit", "AutoExposureTimeUpperLimit", "AutoExposureExposureTimeUpperLimit");
      // Only the upper auto-exposure limits get the 10000 cap. The lower limits keep whatever
      // range the entry obtains.
      _exposureAutoUpperLimitValueFloat.MaxOverride = 10000d;
      _exposureAutoLowerLimitValueInteger = CreateInteger("Lower limit", "AutoExposureTimeLowerLimit", "AutoExposureExposureTimeLowerLimit");
      _exposureAutoUpperLimitValueInteger = CreateInteger("Upper limit", "AutoExposureTimeUpperLimit", "AutoExposureExposureTimeUpperLimit");
      // The integer variant takes the same cap as a long literal, matching its value type.
      _exposureAutoUpperLimitValueInteger.MaxOverride = 10000L;

      _gainValue = CreateFloat(null, "Gain");
      ((SettingsEntryMinMaxValueVM<double>)_gainValue).FormatString = "F2";
      _gainMode = CreateEnum("Auto mode", "GainAuto");
      _gainAutoLowerLimit = CreateFloat("Lower limit", "AutoExposureGainLowerLimit", "AutoGainLowerLimit");
      ((SettingsEntryMinMaxValueVM<double>)_gainAutoLowerLimit).FormatString = "F2";
      _gainAutoUpperLimit = CreateFloat("Upper limit", "AutoExposureGainUpperLimit", "AutoGainUpperLimit");
      ((SettingsEntryMinMaxValueVM<double>)_gainAutoUpperLimit).FormatString = "F2";

      _gamma = CreateFloat(null, "Gamma");
      ((SettingsEntryMinMaxValueVM<double>)_gamma).FormatString = "F2";
      _gammaEnabled = CreateBool("Enable gamma", "GammaEnabled", "GammaEnable");

      _blackLevelLong = CreateInteger(null, "BlackLevel"); // needs to be first overload or they will all be Long instead.
      _blackLevelFloat = CreateFloat(null, "BlackLevel");
      _blackLevelEnabled = CreateBool("Enable black level", "BlackLevelEnabled");

      _whiteBalanceMode = CreateEnum("Auto mode", "BalanceWhiteAuto");
      // White balance ratio also gets an integer and a float entry on the same "BalanceRatio"
      // name, in integer-then-float order like black level.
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

      // Two alternative node names are given for the USB speed feature, as with the other
      // multi-name entries.
      _u3VDeviceCurrentSpeedUSB = CreateEnum(null, "USBSpeedMode", "U3VCurrentSpeed");
      _gevDeviceLinkSpeed = CreateInteger(null, "DeviceLinkSpeed");

      _deviceType = CreateEnum(null, "DeviceType");
      // Built last, after every entry exists. The command just runs ResetSettingsInternal, which
      // stops the device and resets through the shared configurator.
      ResetSettings = new DelegateCommand(ResetSettingsInternal);
    }

    /// <summary>
    /// Each property returns the field typed as its base entry class. Nullable ones mirror the
    /// fields declared with '?'.
    /// </summary>
    public SettingsEntryBoolVM BlackLevelEnabled => _blackLevelEnabled;
    public SettingsEntryLongVM? BlackLevelLong => _blackLevelLong;
    public SettingsEntryEnumerationVM DeviceCurrentSpeedUSB => _u3VDeviceCurrentSpeedUSB;
    public SettingsEntryLongVM DeviceLinkSpeed => _gevDeviceLinkSpeed;
    public SettingsEntryLongVM DeviceLinkThroughputLimit => _deviceLinkThroughputLimit;
    public SettingsEntryEnumerationVM DeviceType => _deviceType;
    public SettingsEntryEnumerationVM? ExposureAutoCompensationMode => _exposureAutoCompensationMode;
    public SettingsEntryDoubleVM? ExposureAutoCompensationValue => _exposureAutoCompensationValue;
    public SettingsEntryEnumerationVM? ExposureMode => _exposureMode;
    public SettingsEntryDoubleVM ExposureTargetGrayValueLowerLimit => _exposureTargetGreyValueLowerLimit;
    public SettingsEntryDoubleVM ExposureTargetGrayValueUpperLimit => _exposureTargetGreyValueUpperLimit;
    public SettingsEntryDoubleVM ExposureTargetGreyValue => _exposureTargetGreyValue;
    public SettingsEntryEnumerationVM ExposureTargetGreyValueAutoMode => _exposureTargetGreyValueAutoMode;
    public SettingsEntryDoubleVM? ExposureValue => _exposureValue;
    public SettingsEntryEnumerationVM? FrameRateAutoMode => _frameRateAutoMode;
    public SettingsEntryBoolVM? FrameRateMode => _frameRateMode;
    public SettingsEntryDoubleVM? FrameRateValue => _frameRateValue;
    public SettingsEntryDoubleVM ResultingFrameRateValue => _resultingFrameRate;
    public SettingsEntryDoubleVM GainAutoLowerLimit => _gainAutoLowerLimit;
    public SettingsEntryDoubleVM GainAutoUpperLimit => _gainAutoUpperLimit;
    public SettingsEntryEnumerationVM? GainMode => _gainMode;
    public SettingsEntryDoubleVM? GainValue => _gainValue;
    public SettingsEntryDoubleVM Gamma => _gamma;
    public SettingsEntryBoolVM GammaEnabled => _gammaEnabled;
    public SettingsEntryLongVM GevPacketSize => _gevPacketSize;
    public SettingsEntryLongVM GevSCPD => _gevSCPD;
    public SettingsEntryLongVM Height => _height;
    public SettingsEntryLongVM OffsetX => _offsetX;
    public SettingsEntryLongVM OffsetY => _offsetY;
    public ICommand ResetSettings { get; }
    public SettingsEntryDoubleVM WhiteBalanceAutoDamping => _whiteBalanceAutoDamping;
    public SettingsEntryDoubleVM WhiteBalanceAutoLowerLimit => _whiteBalanceAutoLowerLimit;
    public SettingsEntryEnumerationVM WhiteBalanceAutoProfile => _whiteBalanceAutoProfile;
    public SettingsEntryDoubleVM WhiteBalanceAutoUpperLimit => _whiteBalanceAutoUpperLimit;
    public SettingsEntryEnumerationVM WhiteBalanceMode => _whiteBalanceMode;
    public SettingsEntryDoubleVM WhiteBalanceRatioFloat => _whiteBalanceRatioFloat;
    public SettingsEntryLongVM Width => _width;


    /// <summary>
    /// Idempotent: the flag check returns early on a second call.
    /// </summary>
    public void Dispose()
    {
      if (_isDisposed)
      {
        return;
      }

      // Every entry field is released here, nullable or not, using the null-conditional call. If
      // one entry's Dispose throws, the entries after it in this sequence are skipped and the
      // exception propagates.
      try
      {
        _resultingFrameRate?.Dispose();

        _exposureTargetGreyValue?.Dispose();
        _exposureTargetGreyValueAutoMode?.Dispose();
        _exposureTargetGreyValueLowerLimit?.Dispose();
        _exposureTargetGreyValueUpperLimit?.Dispose();

        _blackLevelFloat?.Dispose();
        _blackLevelLong?.Dispose();
        _blackLevelEnabled?.Dispose();

        _gamma?.Dispose();
        _gammaEnabled?.Dispose();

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
        _whiteBalanceAutoProfile?.Dispose();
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
        // Set in finally so the object counts as disposed even when an entry's Dispose threw. A
        // later Dispose call will not retry the skipped entries.
        _isDisposed = true;
      }
    }


    /// <summary>
    /// Writes the current settings to the camera. The device must be stopped first, so the two
    /// steps run in sequence.
    /// </summary>
    public async Task Save()
    {
      if (_isDisposed)
      {
        return;
      }

      try
      {
        // Awaited so SaveToCamera only runs after the device has stopped. A VideoException from
        // StopAsync skips the save and goes straight to the dialog.
        await _videoDevice.StopAsync();
        _videoSourceConfigurator.SaveToCamera();
      } catch (VideoException)
      {
        // Only VideoException is caught here. Any other exception from StopAsync or SaveToCamera
        // reaches whoever awaits Save.
        MessageDialog.Current.ShowErrorDialog("Failed to save settings to camera", "An error occurred when writing settings to camera:\n" +
                                              _videoDevice.VideoSource.Name);
      }
    }


    /// <summary>
    /// The four Create helpers differ only in the entry type they build. Each passes the shared
    /// configurator, the optional display-name override and all candidate names unchanged.
    /// </summary>
    private SettingsEntryGenICamBoolVM CreateBool(string? displayNameOverride, params string[] settingNames)
    {
      return new SettingsEntryGenICamBoolVM(_videoSourceConfigurator, displayNameOverride, settingNames);
    }


    private SettingsEntryGenICamEnumVM CreateEnum(string? displayNameOverride, params string[] settingNames)
    {
      return new SettingsEntryGenICamEnumVM(_videoSourceConfigurator, displayNameOverride, settingNames);
    }


    private SettingsEntryGenICamFloatVM CreateFloat(string? displayNameOverride, params string[] settingNames)
    {
      return new SettingsEntryGenICamFloatVM(_videoSourceConfigurator, displayNameOverride, settingNames);
    }


    private SettingsEntryGenICamIntegerVM CreateInteger(string? displayNameOverride, params string[] settingNames)
    {
      return new SettingsEntryGenICamIntegerVM(_videoSourceConfigurator, displayNameOverride, settingNames);
    }


    /// <summary>
    /// Runs as async void from the command, so no caller can await it or observe its exceptions. It
    /// therefore catches every Exception itself and reports it through a generic dialog.
    /// </summary>
    private async void ResetSettingsInternal()
    {
      if (_isDisposed)
      {
        return;
      }

      try
      {
        // Same order as Save: the device is stopped and awaited before ResetSettings is called on
        // the configurator.
        await _videoDevice.StopAsync();
        _videoSourceConfigurator.ResetSettings();
      } catch (Exception)
      {
        MessageDialog.Current.ShowErrorDialog("Failed to reset settings due to unknown error", "Failed to reset setting");
      }
    }

    /// <summary>
    /// Typed accessors for the paired float and integer entries. The float and long variants of the
    /// same feature are both exposed, and the ones declared nullable may be null.
    /// </summary>
    public SettingsEntryDoubleVM? BlackLevelFloat => _blackLevelFloat;
    public SettingsEntryDoubleVM? ExposureAutoLowerLimitValueFloat => _exposureAutoLowerLimitValueFloat;
    public SettingsEntryDoubleVM? ExposureAutoUpperLimitValueFloat => _exposureAutoUpperLimitValueFloat;
    public SettingsEntryLongVM? ExposureAutoLowerLimitValueLong => _exposureAutoLowerLimitValueInteger;
    public SettingsEntryLongVM? ExposureAutoUpperLimitValueLong => _exposureAutoUpperLimitValueInteger;
    public SettingsEntryLongVM WhiteBalanceRatioLong => _whiteBalanceRatioLong;
  }
}
#pragma warning restore CS8618 // Non-nullable property must contain a non-null value when exiting constructor. Consider declaring as nullable.
#pragma warning restore CS8625 // Cannot convert null literal to non-nullable reference type.
