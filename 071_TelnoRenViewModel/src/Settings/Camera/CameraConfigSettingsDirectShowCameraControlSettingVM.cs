/*
 * Shows one DirectShow camera control as an integer value entry paired with an auto/manual mode
 * entry, both tied to the parent camera view model. UpdateAsync reads the current value, its
 * range, the current mode and the offered modes from the configurator. It then sets the entries'
 * limits, the auto flag and which parts can be edited. While a refresh runs, both entries'
 * Updating flags are set so overlapping refreshes return at once.
 */
using System.Collections.ObjectModel;
using MelraLin.Utils.Extensions;
using MelraLin.Video.DirectShow.Graph;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraConfigSettingsDirectShowCameraControlSettingVM : ReactiveObject,
    ICameraConfigSettingsDirectshowCameraControlSettingVM
{
    private readonly DirectshowSettingMode _settingModeType;
    private readonly DirectshowSettingInt _settingValueType;
    private readonly IMessageDialogService _messageDialogService;
    private bool _enabled;

    public CameraConfigSettingsDirectShowCameraControlSettingVM(
        CameraConfigSettingsDirectshowCameraControlVM parent,
        string name,
        DirectshowSettingMode settingModeType,
        DirectshowSettingInt settingValueType,
        IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        Name = name;
        _settingModeType = settingModeType;
        _settingValueType = settingValueType;
        // Both entries are built as the generic types tied to the parent and their setting, so
        // UpdateAsync can later cast Value back to the generic type.
        Value = new SettingsEntryLongVM<DirectshowSettingInt>(parent, settingValueType);
        Auto = new SettingsEntryBoolVM<DirectshowSettingMode>(parent, settingModeType);
    }

    public string Name { get; }
    public SettingsEntryLongVM Value { get; }
    public bool Enabled
    {
        get => _enabled;
        set => this.RaiseAndSetIfChanged(ref _enabled, value);
    }
    public SettingsEntryBoolVM Auto { get; }

    public Task UpdateAsync(IDirectshowConfigurator configurator)
    {
        return UpdateSettingAsync((SettingsEntryLongVM<DirectshowSettingInt>)Value, configurator);
    }

    private async Task UpdateSettingAsync(SettingsEntryLongVM<DirectshowSettingInt> vm, IDirectshowConfigurator configurator)
    {
        // Guards against re-entry: if either entry is already mid-refresh, nothing is read and the
        // call completes at once.
        if (Value.Updating || Auto.Updating)
            return;

        // Both flags are set before the first await so that a second call made while this one
        // waits returns early.
        Value.Updating = true;
        Auto.Updating = true;

        try
        {
            int val = await configurator.GetIntSettingValueAsync(_settingValueType);
            var range = await configurator.GetIntSettingRangeAsync(_settingValueType);

            if (range != null)
            {
                Value.Increment = range.Inc;
                Value.Min = range.Min;
                Value.Max = range.Max;
                // Example: with a range of 0 to 255 and a reported value of 300, the entry
                // receives 255.
                vm.Value = val.Clamp(range.Min, range.Max);
            }
            else
            {
                Value.Value = val;
            }

            string modeValue = await configurator.GetModeSettingValueAsync(_settingModeType);
            ReadOnlyCollection<string> modeRange = await configurator.GetModeSettingRangeAsync(_settingModeType);

            Auto.Value = modeValue == "Auto";
            // The Auto toggle is usable when "Auto" is offered, or when "Manual" is offered
            // together with at least one other mode; a list holding only "Manual" disables it.
            Auto.Enabled = (modeRange != null && modeRange.Contains("Auto")) ||
                           (modeRange != null && modeRange.Contains("Manual") && modeRange.Count > 1);
            // The value is editable only when some mode list exists, either mode is offered, and
            // auto is off.
            Value.Enabled = modeRange != null && (modeRange.Contains("Auto") || modeRange.Contains("Manual")) && !Auto.Value;

            Enabled = Value.Enabled || Auto.Enabled;
        }
        catch (Exception)
        {
        }
        finally
        {
            // Any exception from the configurator is caught and dropped; this block still clears
            // both flags so later refreshes are not blocked.
            Value.Updating = false;
            Auto.Updating = false;
        }
    }
}
