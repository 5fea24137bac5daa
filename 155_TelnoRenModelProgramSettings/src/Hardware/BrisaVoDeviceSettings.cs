/*
 * Holds whether a device reads an external configuration file and that file's path, defaulting to
 * off with an empty path.
 */
namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class BrisaVoDeviceSettings
    {
        public BrisaVoDeviceSettings()
        {
            UseConfigurationFile = false;
            ConfigurationFile = string.Empty;
        }

        public bool UseConfigurationFile { get; set; }
        public string ConfigurationFile { get; set; }
    }
}
