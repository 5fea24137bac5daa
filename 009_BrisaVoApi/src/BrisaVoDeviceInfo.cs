/*
 * Copies firmware version and serial number from either an SDK device info or a discovered device
 * location into a read-only pair exposed as IBrisaVoDeviceInfo.
 */
using BrisaVo.SDK.Api;

namespace BrisaVo.Api
{
    internal class BrisaVoDeviceInfo : IBrisaVoDeviceInfo
    {
        #region ----- Lifecycle -----

        public BrisaVoDeviceInfo(IDeviceInfo info)
        {
            FirmwareVersion = info.FirmwareVersion;
            SerialNumber = info.SerialNumber;
        }

        public BrisaVoDeviceInfo(SDK.Devices.DeviceLocation location)
        {
            FirmwareVersion = location.FirmwareVersion;
            // A location carries its serial number as an object, so only its Code string is kept.
            SerialNumber = location.SerialNumber.Code;
        }

        #endregion

        #region ----- Public Properties -----

        public string FirmwareVersion { get; }

        public string SerialNumber { get; }

        #endregion
    }
}
