/*
 * Base for min/max entries tied to a setting object: the constructor subscribes the handler, so
 * each change the base Value setter accepts (after clamping, validation and the suppression check)
 * reaches the handler together with Setting.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;
public abstract class SettingsEntryMinMaxValueVM<T, S> : SettingsEntryMinMaxValueVM<T>
    where T : struct, IComparable<T>
{
    public S Setting { get; }

    protected SettingsEntryMinMaxValueVM(IHandleValueChangedHandler<T, S> settingChangedHandler, S setting)
    {
        Setting = setting;
        ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
    }
}
