namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A view model for a base integer-based camera setting.
/// </summary>
public class SettingsEntryIntVM : SettingsEntryMinMaxValueVM<int>, ISettingsEntryMinMaxIntVM
{
    /// <summary>
    /// The entry type
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.Long;
}

/// <summary>
/// A view model for an Integer numeric camera setting.
/// </summary>
public sealed class SettingsEntryIntVM<S> : SettingsEntryIntVM
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settingChangedHandler">The camera setting changed handler.</param>
    /// <param name="setting">The Integer setting.</param>
    public SettingsEntryIntVM(IHandleValueChangedHandler<int, S> settingChangedHandler, S setting)
    {
        // Setting is assigned before the handler is subscribed, so every later change forwards
        // with it.
        Setting = setting;
        // Int entries report the Long entry type, so they share the long editor; only real changes
        // are forwarded.
        ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
    }

    /// <summary>
    /// The entry type
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.Long;

    /// <summary>
    /// The setting
    /// </summary>
    public S Setting { get; }
}
