namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A view model for a base single-based camera setting.
/// </summary>
public class SettingsEntryFloatVM : SettingsEntryMinMaxValueVM<float>, ISettingsEntryMinMaxFloatVM
{
    /// <summary>
    /// The entry type
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.Double;
}

/// <summary>
/// A view model for a Single numeric camera setting.
/// </summary>
public sealed class SettingsEntryFloatVM<S> : SettingsEntryFloatVM
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settingChangedHandler">The camera setting changed handler.</param>
    /// <param name="setting">The Float setting.</param>
    public SettingsEntryFloatVM(IHandleValueChangedHandler<float, S> settingChangedHandler, S setting)
    {
        // Setting is assigned before the handler is subscribed, so every later change forwards
        // with it.
        Setting = setting;
        // Only values that differ from the stored one reach the handler. The float entry reports
        // the Double entry type, so it shares the double editor.
        ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
    }

    /// <summary>
    /// The setting
    /// </summary>
    public S Setting { get; }

    /// <summary>
    /// The entry type
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.Double;
}
