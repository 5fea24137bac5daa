namespace TelnoRen.Model.Collect;

/// <summary>
/// Identifies the hardware family and model for a fabricated sim device.
/// Used to determine which distinct device type resource (SIM-DT-P* or SIM-DT-M*)
/// a device should inherit from in Device.yml.
/// </summary>
public sealed record SimDeviceKind(string Family, string ModelTag)
{
    public override string ToString() => $"{Family}/{ModelTag}";

    public static SimDeviceKind Parse(string s)
    {
        ArgumentNullException.ThrowIfNull(s);
        var slashIndex = s.IndexOf('/');
        // Rejects a missing slash, a leading slash (empty family) and a trailing slash (empty
        // model tag); a second slash stays in the model tag, e.g. "A/B/C" → family "A", tag "B/C".
        if (slashIndex <= 0 || slashIndex == s.Length - 1)
        {
            throw new FormatException($"SimDeviceKind must be 'Family/ModelTag', got: '{s}'");
        }
        var family = s.Substring(0, slashIndex);
        var modelTag = s.Substring(slashIndex + 1);
        // Unreachable after the slash-position check, kept as explicit per-field messages.
        if (string.IsNullOrEmpty(family))
        {
            throw new FormatException($"SimDeviceKind family cannot be empty, got: '{s}'");
        }
        if (string.IsNullOrEmpty(modelTag))
        {
            throw new FormatException($"SimDeviceKind modelTag cannot be empty, got: '{s}'");
        }
        return new SimDeviceKind(family, modelTag);
    }
}
