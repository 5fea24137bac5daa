namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A view model for a base double-based camera setting.
/// </summary>
public class SettingsEntryDoubleVM : SettingsEntryMinMaxValueVM<double>, ISettingsEntryMinMaxDoubleVM
{
    /// <summary>
    /// The entry type
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.Double;
}

/// <summary>
/// A view model for a Double numeric camera setting.
/// </summary>
public sealed class SettingsEntryDoubleVM<S> : SettingsEntryDoubleVM
{
    /// <summary>
    /// The entry type
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.Double;

    /// <summary>
    /// The setting
    /// </summary>
    public S Setting { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settingChangedHandler">The camera setting changed handler.</param>
    /// <param name="setting">The Double setting.</param>
    public SettingsEntryDoubleVM(IHandleValueChangedHandler<double, S> settingChangedHandler, S setting)
    {
        // Setting is assigned first because the lambda reads it on every raise, not just once at
        // subscription.
        Setting = setting;
        // Forwards each real change together with the Updating flag, unchanged, to the handler for
        // this setting.
        ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
    }
}
