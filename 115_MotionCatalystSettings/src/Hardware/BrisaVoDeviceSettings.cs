namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Settings to control the BrisaVo amplifier
/// </summary>
public sealed class BrisaVoDeviceSettings
{
    public BrisaVoDeviceSettings()
    {
        // No configuration file is used unless UseConfigurationFile is set, so the path starts
        // empty.
        UseConfigurationFile = false;
        ConfigurationFile = string.Empty;
    }
    public bool UseConfigurationFile { get; set; }

    public string ConfigurationFile { get; set; }
}
