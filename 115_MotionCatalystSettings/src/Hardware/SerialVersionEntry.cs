namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// These classes (and resulting XML file)
/// are used to override the PressurePad
/// version numer.
/// </summary>

public class SerialVersionEntry
{
    public string Serial { get; set; }
    public int Version { get; set; }

    public SerialVersionEntry()
    {
    }

    /// <summary>
    /// Pairs a serial number with the version that overrides the version reported for that pad.
    /// </summary>
    public SerialVersionEntry(string serial, int version)
    {
        Serial = serial;
        Version = version;
    }
}
