/*
 * Unsigned-integer setting entries, reported as Long; the generic form forwards value changes,
 * with its Setting, to a handler.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public class SettingsEntryUIntVM : SettingsEntryMinMaxValueVM<uint>, ISettingsEntryMinMaxUIntVM
{
    // only for Avalonia compiler: 
    public SettingsEntryUIntVM()
    {
    }

    public override SettingsEntryType EntryType => SettingsEntryType.Long;
}

public sealed class SettingsEntryUIntVM<S> : SettingsEntryUIntVM
{
    public S Setting { get; init; }

    public SettingsEntryUIntVM(IHandleValueChangedHandler<uint, S> settingChangedHandler, S setting)
    {
        Setting = setting;
        
        // The lambda reads Setting only when it fires, so an object initializer that sets Setting
        // after construction changes what the handler receives.
        ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
    }

    public override SettingsEntryType EntryType => SettingsEntryType.Long;
}
