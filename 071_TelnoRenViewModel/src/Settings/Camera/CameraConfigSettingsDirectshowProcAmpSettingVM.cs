/*
 * Holds one ProcAmp control's state for the settings screen: a numeric value entry, an auto/manual
 * entry and an overall enabled flag. All three are read from the device's DirectShow configurator.
 * Both entries are constructed with the parent view model and their own tag. UpdateAsync reads
 * range, value, mode and mode range in that order. A refresh that is still running blocks any new
 * one through the entries' Updating flags.
 */
using System.Reactive;
using MelraLin.Video.DirectShow.Graph;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Video.DirectShow;
using MotionCatalyst.Logging;
using MelraLin.Utils.Extensions;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraConfigSettingsDirectshowProcAmpSettingVM(
    CameraConfigSettingsDirectshowProcAmpVM parent, 
    string name, 
    DirectshowSettingMode settingModeType, 
    DirectshowSettingInt settingValueType) : ReactiveObject, ICameraConfigSettingsDirectshowProcAmpSettingVM
{
    public string Name { get; } = name;

    private readonly DirectshowSettingMode _settingModeType = settingModeType;
    private readonly DirectshowSettingInt _settingValueType = settingValueType;

    public SettingsEntryIntVM Value { get; } = new SettingsEntryIntVM<DirectshowSettingInt>(parent, settingValueType);

    private bool _enabled;
    public bool Enabled
    {
        get => _enabled;
        set => this.RaiseAndSetIfChanged(ref _enabled, value);
    }
    
    public SettingsEntryBoolVM Auto { get; } = new SettingsEntryBoolVM<DirectshowSettingMode>(parent, settingModeType); 

    public Task UpdateAsync(IDirectshowConfigurator configurator) => UpdateSettingAsync(configurator);

    private async Task UpdateSettingAsync(IDirectshowConfigurator configurator)
    {
        // Both Updating flags stay raised for the whole read, so a refresh that overlaps a running
        // one returns here without doing anything.
        if (Value.Updating || Auto.Updating) return;

        Value.Updating = true;
        Auto.Updating = true;
        try
        {
            // A null range leaves Increment, Min, Max and Value as they were. The current value is
            // read only when a range is known.
            var range = await configurator.GetIntSettingRangeAsync(_settingValueType);
            if (range != null)
            {
                Value.Increment = range.Inc;
                Value.Min = range.Min;
                Value.Max = range.Max;

                var value = await configurator.GetIntSettingValueAsync(_settingValueType);
                // The value is clamped to the reported range; for example, a reading of 300
                // against a range of 0 to 255 is shown as 255.
                Value.Value = value.Clamp(range.Min, range.Max);
            }

            var modeValue = await configurator.GetModeSettingValueAsync(_settingModeType);
            if (modeValue != null)
            {
                Auto.Value = modeValue == "Auto";
            } 
            
            var modeRange = await configurator.GetModeSettingRangeAsync(_settingModeType);
            if (modeRange != null)
            {
                // The && binds tighter than ||. A range of ["Auto"] enables the checkbox,
                // ["Manual"] alone does not, and ["Manual", "Other"] does.
                Auto.Enabled = modeRange.Contains("Auto") || modeRange.Contains("Manual") && modeRange.Count > 1;
                // The number can be edited only when a mode is reported and auto is off. For
                // example, ["Manual"] with Auto.Value false enables the value entry.
                Value.Enabled = (modeRange.Contains("Auto") || modeRange.Contains("Manual")) && !Auto.Value;
            }
            // This is reached only if every call above succeeded. An exception skips it and leaves
            // the earlier Enabled value.
            Enabled = Value.Enabled || Auto.Enabled;
        }
        catch (Exception)
        {
            // This will happed when we request a value for something 
            // that is not supported by the camera
        }
        finally
        {
            // Cleared in finally, so a failed read never leaves the control blocked from later
            // refreshes.
            Value.Updating = false;
            Auto.Updating = false;
        }
    }
}
