namespace TelnoRen.Utilities.SystemEnvironment
{
    /// <summary>
    /// The machine's hardware as last read. Device checks call Refresh first, so that a device
    /// plugged in or removed since the last check is seen.
    /// </summary>
    public static class HardwareInformation
    {
        private static readonly UsbDeviceModel UsbDevices = new UsbDeviceModel();

        /// <summary>
        /// Reads the connected USB devices again.
        /// </summary>
        public static void Refresh()
        {
            UsbDevices.Refresh();
        }
    }
}
