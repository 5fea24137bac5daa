/*
 * Implements ICameraSettingsEntryGenICamVM as a set of settable entry models with no behaviour of
 * its own. The constructor and Dispose are empty and assign nothing, so every entry property keeps
 * its type's default until a caller sets it. The only logic is in the two mode flags, which are
 * recomputed from CameraSettingsMode on every read, and in Save, which finishes at once without
 * writing anything.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design.Settings.Camera;
public sealed class CameraSettingsEntryGenICamDesignVM : ICameraSettingsEntryGenICamVM, IDisposable
{
    public void Dispose()
    {
    }

    public SettingsEntryEnumerationVM ExposureMode { get; set; }
    public SettingsEntryDoubleVM ExposureValue { get; set; }
    public SettingsEntryDoubleVM ExposureAutoLowerLimitValueFloat { get; set; }
    public SettingsEntryDoubleVM ExposureAutoUpperLimitValueFloat { get; set; }
    public SettingsEntryLongVM ExposureAutoLowerLimitValueLong { get; set; }
    public SettingsEntryLongVM ExposureAutoUpperLimitValueLong { get; set; }

    public SettingsEntryLongVM BlackLevelLong { get; set; }

    public SettingsEntryDoubleVM WhiteBalanceRatioFloat { get; set; }
    public SettingsEntryEnumerationVM ExposureAutoCompensationMode { get; set; }
    public SettingsEntryDoubleVM ExposureAutoCompensationValue { get; set; }
    public SettingsEntryBoolVM FrameRateMode { get; set; }
    public SettingsEntryDoubleVM FrameRateValue { get; set; }
    public SettingsEntryDoubleVM ResultingFrameRateValue { get; set; }
    public SettingsEntryEnumerationVM FrameRateAutoMode { get; set; }
    public SettingsEntryEnumerationVM GainMode { get; set; }
    public SettingsEntryDoubleVM GainValue { get; set; }
    public SettingsEntryDoubleVM GainAutoLowerLimit { get; set; }
    public SettingsEntryDoubleVM GainAutoUpperLimit { get; set; }
    public SettingsEntryLongVM GainAutoTargetBrightness { get; set; }
    public SettingsEntryDoubleVM Gamma { get; set; }
    public SettingsEntryBoolVM GammaEnabled { get; set; }
    public SettingsEntryDoubleVM BlackLevelFloat { get; set; }
    public SettingsEntryBoolVM BlackLevelEnabled { get; set; }
    public SettingsEntryEnumerationVM WhiteBalanceMode { get; set; }
    public SettingsEntryEnumerationVM WhiteBalanceRatioSelector { get; set; }
    public SettingsEntryLongVM WhiteBalanceRatioLong { get; set; }

    public SettingsEntryEnumerationVM WhiteBalanceAutoProfile { get; set; }
    public SettingsEntryDoubleVM WhiteBalanceAutoDamping { get; set; }
    public SettingsEntryDoubleVM WhiteBalanceAutoLowerLimit { get; set; }
    public SettingsEntryDoubleVM WhiteBalanceAutoUpperLimit { get; set; }
    public SettingsEntryLongVM Width { get; set; }
    public SettingsEntryLongVM DeviceLinkThroughputLimit { get; set; }
    public SettingsEntryLongVM GevPacketSize { get; set; }
    public SettingsEntryLongVM GevSCPD { get; set; }
    public SettingsEntryEnumerationVM DeviceCurrentSpeedUSB { get; set; }
    public SettingsEntryLongVM DeviceLinkSpeed { get; set; }
    public SettingsEntryEnumerationVM DeviceType { get; set; }
    /// <summary>
    /// Never assigned here, so it stays null unless a caller supplies a command, and bindings have
    /// to cope with null.
    /// </summary>
    public ICommand? ResetSettings { get; set; }
    /// <summary>
    /// Drives both computed flags below, which read it again each time; nothing in this class
    /// raises a change notification for them when it is set.
    /// </summary>
    public CameraHardwareSettingsLevel CameraSettingsMode { get; set; }
    /// <summary>
    /// Uses the enum's ordering: true for Advanced and for every level whose underlying value is
    /// greater, false for lower ones.
    /// </summary>
    public bool IsAdvancedOrHigher => CameraSettingsMode >= CameraHardwareSettingsLevel.Advanced;
    /// <summary>
    /// An exact match, so unlike IsAdvancedOrHigher it is true for Guru alone.
    /// </summary>
    public bool IsGuruMode => CameraSettingsMode == CameraHardwareSettingsLevel.Guru;
    public SettingsEntryEnumerationVM ExposureTargetGreyValueAutoMode { get; set; }
    public SettingsEntryDoubleVM ExposureTargetGreyValue { get; set; }
    public SettingsEntryDoubleVM ExposureTargetGrayValueLowerLimit { get; set; }
    public SettingsEntryDoubleVM ExposureTargetGrayValueUpperLimit { get; set; }
    public SettingsEntryLongVM Height { get; set; }
    public SettingsEntryLongVM OffsetX { get; set; }
    public SettingsEntryLongVM OffsetY { get; set; }

    /// <summary>
    /// Returns the already completed task, so an awaiting caller continues at once and no setting
    /// is stored anywhere.
    /// </summary>
    public Task Save() => Task.CompletedTask;

    /// <summary>
    /// Empty; no entry object is created, so views bound to these properties see their defaults.
    /// </summary>
    public CameraSettingsEntryGenICamDesignVM()
    {
    }

}
