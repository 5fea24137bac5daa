namespace TelnoRen.Model.Interfaces.Collect;

/// <summary>
/// Known Torbetro amplifier model-number prefixes.
/// </summary>
public static class TorbetroAmplifierIdentification
{
    /// <summary>
    /// Whether <paramref name="modelNumber"/> identifies a Torbetro amplifier, judged
    /// by its model-number prefix.
    /// </summary>
    public static bool IsAmplifierModelNumber(string? modelNumber)
    {
        if (string.IsNullOrEmpty(modelNumber))
            return false;

        // The prefix match ignores case, so any characters after these model numbers still count.
        // Null or empty input returned false above.
        return modelNumber.StartsWith("AM6500", StringComparison.OrdinalIgnoreCase)
               || modelNumber.StartsWith("AM6800", StringComparison.OrdinalIgnoreCase)
               || modelNumber.StartsWith("AM6817", StringComparison.OrdinalIgnoreCase);
    }
}
