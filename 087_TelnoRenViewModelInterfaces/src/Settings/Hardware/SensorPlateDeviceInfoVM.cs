/*
 * Holds public fields describing a sensor plate device and rebuilds a selector title from them on
 * every read, so later field changes show up in it.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public class SensorPlateDeviceInfoVM
    {
        public SensorPlateDeviceInfoVM(string id, string name, string address, bool isConnected, bool isDefinitionFileSupported)
        {
            Id = id;
            Name = name;
            Address = address;
            IsDefinitionFileSupported = isDefinitionFileSupported;
            IsConnected = isConnected;
        }

        public string Address;
        public string Id;
        public bool IsConnected;
        public bool IsDefinitionFileSupported;
        public string Name;

        public string SelectorTitle
        {
            get
            {
                // Null only when both Name and Id are null or empty; otherwise, for example, "P 7
                // on A (connected)".
                if (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Id))
                    return null;

                return $@"{Name} {Id} on {Address} ({(IsConnected ? "connected" : "disconnected")})";
            }
        }
    }
}
