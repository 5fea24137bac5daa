namespace BrisaVo.Api
{
    /// <summary>
    /// Information about BrisaVo device.
    /// </summary>
    public interface IBrisaVoDeviceInfo
    {
        /// <summary>
        /// Device firmware version.
        /// </summary>
        string FirmwareVersion { get; }

        /// <summary>
        /// Device serial number.
        /// </summary>
        string SerialNumber { get; }
    }
}
