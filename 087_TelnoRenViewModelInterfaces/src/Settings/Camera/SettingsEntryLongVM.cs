namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A view model for a base long-based camera setting.
/// </summary>
public class SettingsEntryLongVM : SettingsEntryMinMaxValueVM<long>, ISettingsEntryMinMaxLongVM
{
    /// <summary>
    /// The entry type.
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.Long;
}

/// <summary>
/// A view model for a Long numeric camera setting.
/// </summary>
public sealed class SettingsEntryLongVM<S> : SettingsEntryLongVM
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settingChangedHandler">The camera setting changed handler.</param>
    /// <param name="setting">The Long setting.</param>
    public SettingsEntryLongVM(IHandleValueChangedHandler<long, S> settingChangedHandler, S setting)
    {
        // Setting is assigned before subscribing, because the lambda reads it every time a change
        // is raised.
        Setting = setting;
        // Only changed values are forwarded, so assigning the current value again stays silent.
        ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
    }

    /// <summary>
    /// The setting
    /// </summary>
    public S Setting { get; }

    /// <summary>
    /// The entry type.
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.Long;
}
