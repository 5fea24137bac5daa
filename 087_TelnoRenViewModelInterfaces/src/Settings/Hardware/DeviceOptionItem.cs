namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

/// <summary>
/// Represents a device that can be selected in a settings picker.
/// </summary>
public sealed record DeviceOptionItem(string DeviceId, string DisplayName)
{
    /// <summary>
    /// Pickers that render the item through ToString show the display name rather than the record's
    /// generated member dump.
    /// </summary>
    public override string ToString() => DisplayName;
}
