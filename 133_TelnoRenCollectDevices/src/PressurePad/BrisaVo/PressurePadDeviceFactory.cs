/*
 * Implements IPressurePadDeviceFactory by building one of three pressure pad device types around
 * the connectivity object the caller passes in. Only the BrisaVo device also gets the COM port,
 * the factory's serial number reader and the hardware settings. Zebris and Tactilus devices are
 * built from a pad version and their connectivity. Every device is returned as IPressurePadDevice.
 */
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Devices.PressurePad.Zebris;
using TelnoRen.Collect.Devices.PressurePad.Tactilus;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    public class PressurePadDeviceFactory : IPressurePadDeviceFactory
    {
        /// <summary>
        /// Set once in the constructor without a null check, so whatever is passed is handed to
        /// every BrisaVo device.
        /// </summary>
        private readonly IBrisaVoSerialNumberReader _serialNumberReader;

        public PressurePadDeviceFactory(IBrisaVoSerialNumberReader serialNumberReader)
        {
            _serialNumberReader = serialNumberReader;
        }

        /// <summary>
        /// Each call builds a new device; all BrisaVo devices share the serial number reader given
        /// to the constructor.
        /// </summary>
        public IPressurePadDevice CreateBrisaVo(string comPort, IBrisaVoConnectivity connectivity,
                                                        HardwareSettings hwSettings)
        {
            BrisaVoDevice2 device = new BrisaVoDevice2(comPort, connectivity, _serialNumberReader, hwSettings);
            return device;
        }

        public IPressurePadDevice CreateZebris(IZebrisConnectivity connectivity, PressurePadVersion pressurePadVersion)
        {
            // The device constructor takes the version first, the reverse of this method's
            // parameter order.
            ZebrisDevice device = new ZebrisDevice(pressurePadVersion, connectivity);
            return device;
        }

        public IPressurePadDevice CreateTactilus(ITactilusConnectivity connectivity,
            PressurePadVersion pressurePadVersion)
        {
            TactilusDevice device = new TactilusDevice(pressurePadVersion, connectivity);
            return device;
        }
    }
}
