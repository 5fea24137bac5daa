/*
 * Holds acquisition options for the device and relays both sample-rate changes and Setup's
 * SetupChanged through SettingsChanged.
 */
namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class NIDeviceSettings
    {
        private int _sampleRate;

        public event System.Action SettingsChanged;

        public NIDeviceSettings()
        {
            AutoDetectDeviceSetup = true;
            UseExternalExcitation = false;
            ExcitationVoltage = 2.5;
            VerifySetup = true;
            Setup = new PhysicalDeviceSetup();
            // The lambda reads SettingsChanged when it fires, so handlers added later are reached.
            // A PhysicalDeviceSetup assigned later through the Setup setter is not wired in.
            Setup.SetupChanged += () => SettingsChanged?.Invoke();
            SampleRate = 100;
        }

        public PhysicalDeviceSetup Setup { get; set; }
        public bool AutoDetectDeviceSetup { get; set; }
        public bool UseExternalExcitation { get; set; }
        public double ExcitationVoltage { get; set; }
        public bool VerifySetup { get; set; }
        public int SampleRate 
        { 
            get => _sampleRate;
            set
            {
                if (_sampleRate == value)
                {
                    return;
                }

                _sampleRate = value;
                SettingsChanged?.Invoke();
            }
        }
    }
}
