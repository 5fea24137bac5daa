/*
 * Shows the video-decoder settings of a DirectShow camera as view-model entries and keeps them in
 * step with the device. Each entry is built with this class as its change handler and the setting
 * tag it stands for. When a value changes, the matching ValueChanged overload copies it into the
 * source's stored DirectShow settings. Unless the call is marked as updating, it also writes the
 * value to the device configurator and then calls Update. Update reads every entry back from the
 * device, raising each entry's Updating flag while it reads.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow.Graph;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraConfigSettingsDirectshowVideoDecoderVM :
    ICameraConfigSettingsDirectshowVideoDecoderVM,
    IHandleValueChangedHandler<string, DirectshowSettingMode>,
    IHandleValueChangedHandler<bool, DirectshowSettingInt>,
    IHandleValueChangedHandler<int, DirectshowSettingInt>
{
    /// <summary>
    /// The configurator is fetched from this device on every read and write; it is never cached.
    /// </summary>
    private readonly IVideoDevice _videoDevice;
    /// <summary>
    /// Holds the stored DirectShow settings that the UpdateSettings overloads copy entry values
    /// into.
    /// </summary>
    private readonly VideoSourceDirectShow _videoSource;

    public CameraConfigSettingsDirectshowVideoDecoderVM(
        IVideoDevice videoDevice, VideoSourceDirectShow videoSource)
    {
        _videoDevice = videoDevice;
        _videoSource = videoSource;
        // Each entry gets the setting tag that UpdateSettingAsync passes to the configurator when
        // reading that entry.
        TVFormat = new SettingsEntryEnumerationVM<DirectshowSettingMode>(
            this, DirectshowSettingMode.VideoDecoder_TVFormat);
        VCRInput = new SettingsEntryBoolVM<DirectshowSettingInt>(
            this, DirectshowSettingInt.VideoDecoder_VCRInput);
        OutputEnable = new SettingsEntryBoolVM<DirectshowSettingInt>(
            this, DirectshowSettingInt.VideoDecoder_OutputEnable);
        SignalDetected = new SettingsEntryBoolVM<DirectshowSettingInt>(
            this, DirectshowSettingInt.VideoDecoder_SignalDetected);
        LinesDetected = new SettingsEntryIntVM<DirectshowSettingInt>(
            this, DirectshowSettingInt.VideoDecoder_LinesDetected);
    }
    public SettingsEntryEnumerationVM TVFormat { get; }
    public SettingsEntryBoolVM VCRInput { get; }

    public SettingsEntryBoolVM OutputEnable { get; }

    public SettingsEntryBoolVM SignalDetected { get; }

    public SettingsEntryIntVM LinesDetected { get; }

    /// <summary>
    /// Only the TV format mode is stored; any other mode tag is ignored.
    /// </summary>
    private void UpdateSettings(DirectshowSettingMode k, string v)
    {
        switch (k)
        {
            case DirectshowSettingMode.VideoDecoder_TVFormat:
                _videoSource.SettingsDirectShow.VideoDecoderTVFormat = v;
                break;
        }
    }

    /// <summary>
    /// Only output enable and VCR input are stored; other tags, such as signal detected or lines
    /// detected, are ignored.
    /// </summary>
    private void UpdateSettings(DirectshowSettingInt k, bool v)
    {
        switch (k)
        {
            case DirectshowSettingInt.VideoDecoder_OutputEnable:
                _videoSource.SettingsDirectShow.VideoDecoderOutputEnable = v;
                break;
            case DirectshowSettingInt.VideoDecoder_VCRInput:
                _videoSource.SettingsDirectShow.VideoDecoderVCRInput = v;
                break;
        }
    }

    /// <summary>
    /// Being async void, callers cannot await it. A VideoException from any read is logged and ends
    /// the refresh, so the entries after it are left unread. If the configurator is not a
    /// DirectShow one, nothing is read.
    /// </summary>
    public async void Update()
    {
        try
        {
            IVideoSourceConfigurator? xx = _videoDevice.GetConfig();

            if (xx is IDirectshowConfigurator vid)
            {
                await UpdateSettingAsync(TVFormat, vid);
                
                await UpdateSettingAsync(VCRInput, vid);
                await UpdateSettingAsync(OutputEnable, vid);
                await UpdateSettingAsync(SignalDetected, vid);
                await UpdateSettingAsync(LinesDetected, vid);
                
            }
        }
        catch (VideoException e)
        {
            Log.VM.Error(e);
        }
    }
    private async Task UpdateSettingAsync(SettingsEntryMinMaxValueVM<int> vmX, IDirectshowConfigurator configurator)
    {
        if (vmX is not SettingsEntryIntVM<DirectshowSettingInt> vm) throw new ArgumentNullException(nameof(vm));
        // An entry already being refreshed is skipped. The finally block clears the flag even when
        // a read throws.
        if (vmX.Updating) return;
        vmX.Updating = true;
        try
        {
            int val = await configurator.GetIntSettingValueAsync(vm.Setting);
            // The range is applied before Value so the clamp uses the device's limits: with Min 0
            // and Max 10, a device value of 12 is shown as 10.
            MinMaxIncValue<int>? range = await configurator.GetIntSettingRangeAsync(vm.Setting);

            if (range != null)
            {
                vmX.Increment = range.Inc;
                vmX.Min = range.Min;
                vmX.Max = range.Max;
                vmX.Value = val.Clamp(range.Min, range.Max);
            }
            else
            {
                // Without a range, the earlier Min, Max and Increment stay as they were and the
                // raw value is shown.
                vmX.Value = val;
            }
        }
        finally
        {
            vmX.Updating = false;
        }
    }

    private async Task UpdateSettingAsync(SettingsEntryBoolVM vmX, IDirectshowConfigurator configurator)
    {
        if (vmX is not SettingsEntryBoolVM<DirectshowSettingInt> vm) throw new ArgumentNullException(nameof(vm));
        if (vmX.Updating) return;
        vmX.Updating = true;
        try
        {
            // The device reports flags as ints, and only exactly 1 reads as true, so 0, 2 and -1
            // all read as false.
            vmX.Value = await configurator.GetIntSettingValueAsync(vm.Setting) == 1;
        }
        finally
        {
            vmX.Updating = false;
        }
    }

    private async Task UpdateSettingAsync(SettingsEntryEnumerationVM vmX, IDirectshowConfigurator configurator)
    {
        if (vmX is not SettingsEntryEnumerationVM<DirectshowSettingMode> vm) throw new ArgumentNullException(nameof(vm));
        if (vmX.Updating) return;
        vmX.Updating = true;
        try
        {
            vmX.AvailableValues = await configurator.GetModeSettingRangeAsync(vm.Setting);
            vmX.Value = await configurator.GetModeSettingValueAsync(vm.Setting);
        }
        finally
        {
            vmX.Updating = false;
        }
    }

    /// <summary>
    /// The local settings are updated even when updating is true; only the device write and the
    /// refresh after it are skipped. ForgetAsync's handler logs a failed write as a warning.
    /// </summary>
    public async void ValueChanged(string value, DirectshowSettingMode tag, bool updating)
    {
        UpdateSettings(tag, value);
        if (updating) return;
        await ((IDirectshowConfigurator)_videoDevice.GetConfig()).SetModeSettingValueAsync(tag, value).
            ForgetAsync( e => { Log.VM.Warn(e,"Failed to set mode sitting value"); });
        // Update runs once the write has finished, so it reads the new value.
        Update();
    }
    public async void ValueChanged(bool value, DirectshowSettingInt tag, bool updating)
    {
        UpdateSettings(tag, value);
        if (updating) return;
        // True is sent as 1 and false as 0, which matches the bool read treating 1 as true.
        await ((IDirectshowConfigurator)_videoDevice.GetConfig()).SetIntSettingValueAsync(tag, value ? 1 : 0).
            ForgetAsync( e => { Log.VM.Warn(e,"Failed to set int sitting value"); });
        Update();
    }

    public async void ValueChanged(int value, DirectshowSettingInt tag, bool updating)
    {
        // Locally the value is stored as a flag that is true only for 1, so 5 is stored as false,
        // while the device receives 5 unchanged.
        UpdateSettings(tag, value == 1);
        if (updating) return;
        await ((IDirectshowConfigurator)_videoDevice.GetConfig()).SetIntSettingValueAsync(tag, value).
            ForgetAsync( e => { Log.VM.Warn(e,"Failed to set int sitting value"); });
        Update();
    }
}
