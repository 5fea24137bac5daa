/*
 * Pairs a vertical and a horizontal PhysicalDevice, each identified by a serial number, and turns
 * a vertical device's serial-number change into a parameterless SetupChanged event.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class PhysicalDeviceSetup
    {
        public PhysicalDevice VerticalDevice;
        public PhysicalDevice HorizontalDevice;

        public event Action SetupChanged;

        public PhysicalDeviceSetup()
        {
            VerticalDevice = new PhysicalDevice();
            HorizontalDevice = new PhysicalDevice();
            VerticalDevice.DeviceChanced += MyDeviceChanged;
        }

        /// <summary>
        /// The property name passed by DeviceChanced is discarded.
        /// </summary>
        private void MyDeviceChanged(string property)
        {
            SetupChanged?.Invoke();
        }
    }

    public class PhysicalDevice
    {
        private string _serialNumber;

        public event Action<string> DeviceChanced;

        public PhysicalDevice()
        {
            // Assigning null to the already-null field returns early, so no event fires during
            // construction.
            SerialNumber = null;

        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (_serialNumber == value)
                {
                    return;
                }

                _serialNumber = value;
                DeviceChanced?.Invoke(nameof(SerialNumber));
            }
        }
    }
}
