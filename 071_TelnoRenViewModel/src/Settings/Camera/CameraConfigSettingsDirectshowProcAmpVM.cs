/*
 * Links the ProcAmp (image adjustment) section of the DirectShow camera settings screen to the
 * device and to the saved video source settings. Nine child view models are created in the
 * constructor and kept in a list, and Update refreshes them one after another from the DirectShow
 * configurator. Change callbacks from the children first write the value or mode into the video
 * source's DirectShow settings. They then send it to the device unless the change came from a
 * refresh. Restore-defaults, Update and the mode callback are async void, so callers cannot await
 * them, and their errors are logged rather than thrown.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using VideoSourceDirectShow = MelraLin.Collect.Core.Video.VideoSourceDirectShow;
using MelraLin.Utils.Extensions;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraConfigSettingsDirectshowProcAmpVM : ReactiveObject, 
    ICameraConfigSettingsDirectshowProcAmpVM, 
    IHandleValueChangedHandler<int, DirectshowSettingInt>,
    IHandleValueChangedHandler<bool, DirectshowSettingMode>
{
    private readonly IVideoDevice _videoDevice;
    private readonly VideoSourceDirectShow _videoSource;
    /// <summary>
    /// Filled in the constructor through CreateSettingsVM. It is the only list Update walks.
    /// </summary>
    private readonly List<CameraConfigSettingsDirectshowProcAmpSettingVM> _settings = [];

    public CameraConfigSettingsDirectshowProcAmpVM(IVideoDevice videoDevice, VideoSourceDirectShow videoSource)
    {
        _videoDevice = videoDevice;
        _videoSource = videoSource;

        // The display name, mode tag and value tag are passed in that order. Each call also
        // registers the child in _settings.
        Brightness = CreateSettingsVM("Brightness", DirectshowSettingMode.Procamp_Brightness, DirectshowSettingInt.Procamp_Brightness);
        Contrast = CreateSettingsVM("Contrast", DirectshowSettingMode.Procamp_Contrast, DirectshowSettingInt.Procamp_Contrast);
        Hue = CreateSettingsVM("Hue", DirectshowSettingMode.Procamp_Hue, DirectshowSettingInt.Procamp_Hue);
        Saturation = CreateSettingsVM("Saturation", DirectshowSettingMode.Procamp_Saturation, DirectshowSettingInt.Procamp_Saturation);
        // The Sharpness property is shown under the name "EdgeEnhancement", while its tags stay
        // Procamp_Sharpness.
        Sharpness = CreateSettingsVM("EdgeEnhancement", DirectshowSettingMode.Procamp_Sharpness, DirectshowSettingInt.Procamp_Sharpness);
        Gamma = CreateSettingsVM("Gamma", DirectshowSettingMode.Procamp_Gamma, DirectshowSettingInt.Procamp_Gamma);
        WhiteBalance = CreateSettingsVM("White Balance", DirectshowSettingMode.Procamp_WhiteBalance, DirectshowSettingInt.Procamp_WhiteBalance);
        BacklightCompensation = CreateSettingsVM("Backlight Comp", DirectshowSettingMode.Procamp_BacklightCompensation, DirectshowSettingInt.Procamp_BacklightCompensation);
        Gain = CreateSettingsVM("Gain", DirectshowSettingMode.Procamp_Gain, DirectshowSettingInt.Procamp_Gain);
    }

    public ICameraConfigSettingsDirectshowProcAmpSettingVM Brightness { get; }
    public ICameraConfigSettingsDirectshowProcAmpSettingVM Contrast { get; }
    public ICameraConfigSettingsDirectshowProcAmpSettingVM Hue { get; }
    public ICameraConfigSettingsDirectshowProcAmpSettingVM Saturation { get; }
    public ICameraConfigSettingsDirectshowProcAmpSettingVM Sharpness { get; }
    public ICameraConfigSettingsDirectshowProcAmpSettingVM Gamma { get; }
    public ICameraConfigSettingsDirectshowProcAmpSettingVM WhiteBalance { get; }
    public ICameraConfigSettingsDirectshowProcAmpSettingVM BacklightCompensation { get; }
    public ICameraConfigSettingsDirectshowProcAmpSettingVM Gain { get; }

    private ICommand? _restoreDefaultsCommand;

    /// <summary>
    /// The command is created once and cached. The handler is async void, so the command completes
    /// before the device restore and refresh have finished.
    /// </summary>
    public ICommand RestoreDefaultsCommand => 
        _restoreDefaultsCommand ?? (_restoreDefaultsCommand = ReactiveCommand.Create(HandleRestoreDefaultsCommand));

    /// <summary>
    /// A true argument skips the refresh entirely. The children are awaited in turn inside one try,
    /// so an exception that reaches here is logged and stops the remaining children.
    /// </summary>
    public async void Update(bool update = false)
    {
        if (update) return;

        try
        {
            var configurator = _videoDevice.GetConfig() as IDirectshowConfigurator;
            if (configurator != null)
            {
                foreach (var setting in _settings)
                {
                    await setting.UpdateAsync(configurator);
                }
            }
        }
        catch (Exception e)
        {
            Log.VM.Error(e);
        }
    }

    /// <summary>
    /// The saved mode is updated before the updating check, so values read back during a refresh
    /// are stored without being written back to the device. The cast throws if the device
    /// configuration is not a DirectShow configurator.
    /// </summary>
    public async void ValueChanged(bool value, DirectshowSettingMode tag, bool updating)
    {
        UpdateSettings(tag, value);
        if (updating) return;

        await ((IDirectshowConfigurator)_videoDevice.GetConfig()!).SetModeSettingValueAsync(tag, value ? "Auto" : "Manual").ForgetAsync(e =>
        {
            Log.VM.Warn(e, "Failed to set mode setting value");
        });

        // The refresh starts once the mode change has finished, so it reads values from after the
        // switch.
        Update(updating);
    }

    /// <summary>
    /// The saved value is updated even while refreshing. The device write is skipped in that case
    /// and is otherwise fire-and-forget, with failures logged as warnings.
    /// </summary>
    public void ValueChanged(int value, DirectshowSettingInt tag, bool updating)
    {
        UpdateSettings(tag, value);
        if (updating) return;

        ((IDirectshowConfigurator)_videoDevice.GetConfig()!).SetIntSettingValueAsync(tag, value).ForgetAsync(e =>
        {
            Log.VM.Warn(e, "Failed to set int setting value");
        });
    }

    /// <summary>
    /// Passes this as the parent of each child. Its value and mode entries are constructed with
    /// this parent and their own tags.
    /// </summary>
    private CameraConfigSettingsDirectshowProcAmpSettingVM CreateSettingsVM(string n, DirectshowSettingMode a, DirectshowSettingInt b)
    {
        var vm = new CameraConfigSettingsDirectshowProcAmpSettingVM(this, n, a, b);
        _settings.Add(vm);
        return vm;
    }

    /// <summary>
    /// Returns quietly when no DirectShow configurator is available. The refresh starts only after
    /// the restore command has completed, so it reads the restored values.
    /// </summary>
    private async void HandleRestoreDefaultsCommand()
    {
        try
        {
            if (_videoDevice.GetConfig() is not IDirectshowConfigurator configurator) return;
            await configurator.RunSettingCommandAsync(DirectshowSettingCommand.Procamp_RestoreDefaults);
            Update();
        }
        catch (Exception e)
        {
            Log.VM.Warn(e, "Failed to run setting command");
        }
    }

    /// <summary>
    /// Maps each ProcAmp tag to its field in the saved DirectShow settings. Any other tag, such as
    /// a camera-control one, throws ArgumentOutOfRangeException.
    /// </summary>
    private void UpdateSettings(DirectshowSettingInt k, int v)
    {
        switch (k)
        {
            case DirectshowSettingInt.Procamp_Brightness: _videoSource.SettingsDirectShow.ProcAmpBrightness = v; break;
            case DirectshowSettingInt.Procamp_Contrast: _videoSource.SettingsDirectShow.ProcAmpContrast = v; break;
            case DirectshowSettingInt.Procamp_Hue: _videoSource.SettingsDirectShow.ProcAmpHue = v; break;
            case DirectshowSettingInt.Procamp_Saturation: _videoSource.SettingsDirectShow.ProcAmpSaturation = v; break;
            case DirectshowSettingInt.Procamp_Sharpness: _videoSource.SettingsDirectShow.ProcAmpSharpness = v; break;
            case DirectshowSettingInt.Procamp_Gamma: _videoSource.SettingsDirectShow.ProcAmpGamma = v; break;
            case DirectshowSettingInt.Procamp_ColorEnable: _videoSource.SettingsDirectShow.ProcAmpColorEnable = v; break;
            case DirectshowSettingInt.Procamp_WhiteBalance: _videoSource.SettingsDirectShow.ProcAmpWhiteBalance = v; break;
            case DirectshowSettingInt.Procamp_BacklightCompensation: _videoSource.SettingsDirectShow.ProcAmpBacklightCompensation = v; break;
            case DirectshowSettingInt.Procamp_Gain: _videoSource.SettingsDirectShow.ProcAmpGain = v; break;
            default: throw new ArgumentOutOfRangeException(nameof(k));
        }
    }
    
    /// <summary>
    /// Stores true as "Auto" and false as "Manual", the same strings ValueChanged sends to the
    /// device.
    /// </summary>
    private void UpdateSettings(DirectshowSettingMode k, bool v)
    {
        switch (k)
        {
            case DirectshowSettingMode.Procamp_Brightness: _videoSource.SettingsDirectShow.ProcAmpBrightnessFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_Contrast: _videoSource.SettingsDirectShow.ProcAmpContrastFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_Hue: _videoSource.SettingsDirectShow.ProcAmpHueFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_Saturation: _videoSource.SettingsDirectShow.ProcAmpSaturationFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_Sharpness: _videoSource.SettingsDirectShow.ProcAmpSharpnessFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_Gamma: _videoSource.SettingsDirectShow.ProcAmpGammaFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_ColorEnable: _videoSource.SettingsDirectShow.ProcAmpColorEnableFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_WhiteBalance: _videoSource.SettingsDirectShow.ProcAmpWhiteBalanceFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_BacklightCompensation: _videoSource.SettingsDirectShow.ProcAmpBacklightCompensationFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.Procamp_Gain: _videoSource.SettingsDirectShow.ProcAmpGainFlag = v ? "Auto" : "Manual"; break;
            default: throw new ArgumentOutOfRangeException(nameof(k));
        }
    }
}
