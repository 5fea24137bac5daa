/*
 * Exposes the GenICam camera settings page as groups of typed entries for exposure, frame rate,
 * gain, gamma, black level, white balance, image geometry and the device link. It also carries a
 * settable settings level with read-only advanced and guru flags, a reset command and an
 * asynchronous Save. Several features appear in more than one value type: auto exposure limits and
 * black level come as float and long entries, and the white balance ratio comes as long and double
 * entries. The interface is disposable.
 */
using System.Windows.Input;
using MelraLin.Collect.Core.Video;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryGenICamVM : IDisposable
{
    #region Exposure
    
    SettingsEntryEnumerationVM ExposureMode { get; }
    SettingsEntryDoubleVM ExposureValue { get; }
    SettingsEntryEnumerationVM ExposureAutoCompensationMode { get; }
    SettingsEntryDoubleVM ExposureAutoCompensationValue { get; }
    #endregion
    #region FrameRate
    
    /// <summary>
    /// Frame rate mode is a boolean entry, where the exposure and gain modes are enumerations, and
    /// ResultingFrameRateValue is listed apart from the requested FrameRateValue.
    /// </summary>
    SettingsEntryBoolVM FrameRateMode { get; }
    SettingsEntryDoubleVM FrameRateValue { get; }
    SettingsEntryDoubleVM ResultingFrameRateValue { get; }
    SettingsEntryEnumerationVM FrameRateAutoMode { get; }
    #endregion
    #region Gain
    
    SettingsEntryEnumerationVM GainMode { get; }
    SettingsEntryDoubleVM GainValue { get; }
    SettingsEntryDoubleVM GainAutoLowerLimit { get; }
    SettingsEntryDoubleVM GainAutoUpperLimit { get; }
    /// <summary>
    /// The gain target brightness is a long entry, while the other gain entries are doubles.
    /// </summary>
    SettingsEntryLongVM GainAutoTargetBrightness { get; }
    #endregion
    #region Gamma
    
    SettingsEntryDoubleVM Gamma { get; }
    SettingsEntryBoolVM GammaEnabled { get; }
    #endregion

    #region Black Level
    
    // Camera's use either non or both
    SettingsEntryDoubleVM BlackLevelFloat { get; }
    SettingsEntryBoolVM BlackLevelEnabled { get; }
    #endregion
    #region White Balance
    
    SettingsEntryEnumerationVM WhiteBalanceMode { get; }
    /// <summary>
    /// The ratio selector sits beside two ratio entries, one long and one double.
    /// </summary>
    SettingsEntryEnumerationVM WhiteBalanceRatioSelector { get; }
    SettingsEntryLongVM WhiteBalanceRatioLong { get; }
    SettingsEntryDoubleVM WhiteBalanceRatioFloat { get; }
    SettingsEntryEnumerationVM WhiteBalanceAutoProfile { get; }
    SettingsEntryDoubleVM WhiteBalanceAutoDamping { get; }
    SettingsEntryDoubleVM WhiteBalanceAutoLowerLimit { get; }
    SettingsEntryDoubleVM WhiteBalanceAutoUpperLimit { get; }
    #endregion
    #region Height, Width

    SettingsEntryLongVM Height { get; }
    SettingsEntryLongVM OffsetX { get; }
    SettingsEntryLongVM OffsetY { get; }
    SettingsEntryLongVM Width { get; }
    #endregion
    #region  Device

   
    
    
    /// <summary>
    /// Device entries mix long link, throughput and Gev packet values with enumerations for the
    /// current USB speed and the device type.
    /// </summary>
    SettingsEntryLongVM DeviceLinkThroughputLimit { get; }
    SettingsEntryLongVM GevPacketSize { get; }
    SettingsEntryLongVM GevSCPD { get; }
    SettingsEntryEnumerationVM DeviceCurrentSpeedUSB { get; }
    SettingsEntryLongVM DeviceLinkSpeed { get; }
    SettingsEntryEnumerationVM DeviceType { get; }
    #endregion

    #region DUMMIES

    /// <summary>
    /// ResetSettings is exposed as a command, not as a method like Save.
    /// </summary>
    ICommand ResetSettings { get; }
    
    /// <summary>
    /// CameraSettingsMode is the only settable member here that is not an entry; IsAdvancedOrHigher
    /// and IsGuruMode are read-only flags beside it.
    /// </summary>
    MelraLin.Collect.Core.Video.CameraHardwareSettingsLevel CameraSettingsMode { get; set; }
    bool IsAdvancedOrHigher { get; }
    bool IsGuruMode { get; }
   

    /// <summary>
    /// The exposure target grey value entries follow; the auto exposure limits below come in float
    /// and long variants, as black level does with BlackLevelFloat and BlackLevelLong.
    /// </summary>
    SettingsEntryEnumerationVM ExposureTargetGreyValueAutoMode { get; }
    SettingsEntryDoubleVM ExposureTargetGreyValue { get; }
    
    SettingsEntryDoubleVM ExposureTargetGrayValueLowerLimit { get; }
    SettingsEntryDoubleVM ExposureTargetGrayValueUpperLimit { get; }
    
    SettingsEntryDoubleVM ExposureAutoLowerLimitValueFloat { get; }
    SettingsEntryDoubleVM ExposureAutoUpperLimitValueFloat { get; }

    SettingsEntryLongVM ExposureAutoLowerLimitValueLong { get; }
    SettingsEntryLongVM ExposureAutoUpperLimitValueLong { get; }
    SettingsEntryLongVM BlackLevelLong { get; }
    #endregion

    /// <summary>
    /// Save returns a Task, so callers should await it to observe its completion or failure.
    /// </summary>
    Task Save();
}
