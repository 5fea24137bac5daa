/*
 * Links the camera-control section of the DirectShow camera settings screen to the device and to
 * the saved source settings. The constructor builds one child view model per control and records
 * each in a list. Refreshes walk that list, and each child reads its values from the device's
 * DirectShow configurator. When a child reports a change, the value is first copied into the video
 * source's DirectShow settings. It is then sent to the device, unless the change came from a
 * refresh. Restoring defaults runs a device command and then refreshes every child.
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
using TelnoRen.Model.Interfaces.Platform;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraConfigSettingsDirectshowCameraControlVM : ReactiveObject, 
    ICameraConfigSettingsDirectshowCameraControlVM,
    IHandleValueChangedHandler<long, DirectshowSettingInt>,
    IHandleValueChangedHandler<bool, DirectshowSettingMode>
{
    private readonly IVideoDevice _videoDevice;
    private readonly VideoSourceDirectShow _videoSource;
    private readonly IMessageDialogService _messageDialogService;
    /// <summary>
    /// Filled only by CreateSettingsVM during construction. UpdateAsync visits the children in that
    /// order: Exposure first and Zoom last.
    /// </summary>
    private readonly List<CameraConfigSettingsDirectShowCameraControlSettingVM> _settings = [];

    public CameraConfigSettingsDirectshowCameraControlVM(
        IVideoDevice videoDevice, 
        VideoSourceDirectShow videoSource,
        IMessageDialogService messageDialogService)
    {
        _videoDevice = videoDevice;
        _videoSource = videoSource;
        _messageDialogService = messageDialogService;

        // Each CreateSettingsVM call also adds the child to _settings, so a control created
        // anywhere else would never be refreshed by UpdateAsync.
        Exposure = CreateSettingsVM("Exposure", DirectshowSettingMode.CameraControl_Exposure, DirectshowSettingInt.CameraControl_Exposure);
        Focus = CreateSettingsVM("Focus", DirectshowSettingMode.CameraControl_Focus, DirectshowSettingInt.CameraControl_Focus);
        Iris = CreateSettingsVM("Iris", DirectshowSettingMode.CameraControl_Iris, DirectshowSettingInt.CameraControl_Iris);
        Pan = CreateSettingsVM("Pan", DirectshowSettingMode.CameraControl_Pan, DirectshowSettingInt.CameraControl_Pan);
        Roll = CreateSettingsVM("Roll", DirectshowSettingMode.CameraControl_Roll, DirectshowSettingInt.CameraControl_Roll);
        Tilt = CreateSettingsVM("Tilt", DirectshowSettingMode.CameraControl_Tilt, DirectshowSettingInt.CameraControl_Tilt);
        Zoom = CreateSettingsVM("Zoom", DirectshowSettingMode.CameraControl_Zoom, DirectshowSettingInt.CameraControl_Zoom);
    }

    public ICameraConfigSettingsDirectshowCameraControlSettingVM Exposure { get; }
    public ICameraConfigSettingsDirectshowCameraControlSettingVM Focus { get; }
    public ICameraConfigSettingsDirectshowCameraControlSettingVM Iris { get; }
    public ICameraConfigSettingsDirectshowCameraControlSettingVM Pan { get; }
    public ICameraConfigSettingsDirectshowCameraControlSettingVM Roll { get; }
    public ICameraConfigSettingsDirectshowCameraControlSettingVM Tilt { get; }
    public ICameraConfigSettingsDirectshowCameraControlSettingVM Zoom { get; }

    private ICommand? _restoreDefaultsCommand;

    /// <summary>
    /// The command is created on first access and cached in _restoreDefaultsCommand, so every later
    /// read returns the same ReactiveCommand instance.
    /// </summary>
    public ICommand RestoreDefaultsCommand => 
        _restoreDefaultsCommand ?? (_restoreDefaultsCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                await HandleRestoreDefaultsCommandAsync();
            }
            catch (Exception)
            {
                // The dialog gives the user feedback. The rethrow then hands the same exception to
                // the command, which ReactiveCommand reports through its ThrownExceptions stream.
                _messageDialogService.ShowErrorDialog("Failed to restore defaults", "Failed to restore default settings.");
                throw;
            }
        }));

    /// <summary>
    /// A true argument returns at once without touching the device; only the default false
    /// refreshes. Children are awaited one at a time, so no two device reads overlap. If the device
    /// configuration is not an IDirectshowConfigurator, nothing is refreshed and no error is
    /// raised.
    /// </summary>
    public async Task UpdateAsync(bool update = false)
    {
        if (update) return;

        var configurator = _videoDevice.GetConfig() as IDirectshowConfigurator;
        if (configurator != null)
        {
            foreach (var setting in _settings)
            {
                await setting.UpdateAsync(configurator);
            }
        }
    }

    /// <summary>
    /// Runs the async mode handler as fire-and-forget so this interface method can stay
    /// synchronous. Any failure, including a failed cast of the device configuration, is logged as
    /// a video error.
    /// </summary>
    public void ValueChanged(bool value, DirectshowSettingMode tag, bool updating)
    {
        ValueChangedModeAsync(value, tag, updating).ForgetAsync(e =>
        {
            Log.Video.Error(e, "Failed to set mode setting value");
        });
    }

    private async Task ValueChangedModeAsync(bool value, DirectshowSettingMode tag, bool updating)
    {
        // The saved settings are updated before the updating check, so values read back during a
        // refresh are stored too; only the device write is skipped.
        UpdateSettings(tag, value);
        if (updating) return;

        // The mode travels as the strings "Auto" or "Manual", the same text UpdateSettings stores.
        // The cast assumes a DirectShow configurator, and a failure here faults the task that
        // ValueChanged logs.
        await ((IDirectshowConfigurator)_videoDevice.GetConfig()!).SetModeSettingValueAsync(tag, value ? "Auto" : "Manual");
        // Updating is false here, so this is a full refresh. Switching between auto and manual can
        // change each control's value and which inputs are enabled.
        await UpdateAsync(updating);
    }

    public void ValueChanged(long value, DirectshowSettingInt tag, bool updating)
    {
        // The long is cast to int both for storage and for the device write below. The handler
        // interface here uses long, while the ProcAmp view model uses int.
        UpdateSettings(tag, (int)value);
        if (updating) return;

        ((IDirectshowConfigurator)_videoDevice.GetConfig()!).SetIntSettingValueAsync(tag, (int)value).ForgetAsync(e =>
        {
            Log.Video.Warn(e, "Failed to set setting value");
        });
    }

    /// <summary>
    /// Passes this as the parent, and the short parameter names are forwarded in order: display
    /// name, mode tag, then value tag.
    /// </summary>
    private CameraConfigSettingsDirectShowCameraControlSettingVM CreateSettingsVM(string n, DirectshowSettingMode a, DirectshowSettingInt b)
    {
        var vm = new CameraConfigSettingsDirectShowCameraControlSettingVM(this, n, a, b, _messageDialogService);
        _settings.Add(vm);
        return vm;
    }

    /// <summary>
    /// Any failure is logged and swallowed here. The refresh runs even when the device has no
    /// DirectShow configurator, so the screen still re-reads whatever it can.
    /// </summary>
    private async Task HandleRestoreDefaultsCommandAsync()
    {
        try
        {
            if (_videoDevice.GetConfig() is IDirectshowConfigurator configurator)
            {
                await configurator.RunSettingCommandAsync(DirectshowSettingCommand.CameraControl_RestoreDefaults);
            }
            await UpdateAsync();
        }
        catch (Exception e)
        {
            Log.VM.Error(e);
        }
    }

    /// <summary>
    /// Maps each camera-control tag to its field in the saved DirectShow settings. A tag outside
    /// these seven throws ArgumentOutOfRangeException.
    /// </summary>
    private void UpdateSettings(DirectshowSettingInt k, int v)
    {
        switch (k)
        {
            case DirectshowSettingInt.CameraControl_Exposure: _videoSource.SettingsDirectShow.CameraControlExposure = v; break;
            case DirectshowSettingInt.CameraControl_Focus: _videoSource.SettingsDirectShow.CameraControlFocus = v; break;
            case DirectshowSettingInt.CameraControl_Iris: _videoSource.SettingsDirectShow.CameraControlIris = v; break;
            case DirectshowSettingInt.CameraControl_Pan: _videoSource.SettingsDirectShow.CameraControlPan = v; break;
            case DirectshowSettingInt.CameraControl_Roll: _videoSource.SettingsDirectShow.CameraControlRoll = v; break;
            case DirectshowSettingInt.CameraControl_Tilt: _videoSource.SettingsDirectShow.CameraControlTilt = v; break;
            case DirectshowSettingInt.CameraControl_Zoom: _videoSource.SettingsDirectShow.CameraControlZoom = v; break;
            default: throw new ArgumentOutOfRangeException(nameof(k));
        }
    }
    
    /// <summary>
    /// True is stored as "Auto" and false as "Manual". Any other tag throws, just like the integer
    /// overload.
    /// </summary>
    private void UpdateSettings(DirectshowSettingMode k, bool v)
    {
        switch (k)
        {
            case DirectshowSettingMode.CameraControl_Exposure: _videoSource.SettingsDirectShow.CameraControlExposureFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.CameraControl_Focus: _videoSource.SettingsDirectShow.CameraControlFocusFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.CameraControl_Iris: _videoSource.SettingsDirectShow.CameraControlIrisFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.CameraControl_Pan: _videoSource.SettingsDirectShow.CameraControlPanFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.CameraControl_Roll: _videoSource.SettingsDirectShow.CameraControlRollFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.CameraControl_Tilt: _videoSource.SettingsDirectShow.CameraControlTiltFlag = v ? "Auto" : "Manual"; break;
            case DirectshowSettingMode.CameraControl_Zoom: _videoSource.SettingsDirectShow.CameraControlZoomFlag = v ? "Auto" : "Manual"; break;
            default: throw new ArgumentOutOfRangeException(nameof(k));
        }
    }
}
