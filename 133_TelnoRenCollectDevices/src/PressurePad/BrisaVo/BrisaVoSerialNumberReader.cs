/*
 * Reads a device's serial number over a COM port through BrisaVoDevice inside a profiling scope.
 * It returns null when no port is given or when any exception is thrown, and logs the exception.
 * Otherwise it returns the cleaned reply.
 */
namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    using System;

    using ZalreTro;

    using TelnoRen.Services.Logging;
    using TelnoRen.Utilities;

    public class BrisaVoSerialNumberReader : IBrisaVoSerialNumberReader
    {
        public string GetSerialNumber(string comPort)
        {
            // A null or empty port returns at once, before any device access or profiling.
            if (string.IsNullOrEmpty(comPort))
            {
                return null;
            }

            try
            {
                using (ProfilingHelper.Create("GetSerialNumberFromDeviceOnComPort", true))
                {
                    string serialNumber = BrisaVoDevice.GetSerialNumber(comPort);

                    if (string.IsNullOrEmpty(serialNumber))
                    {
                        // A null or empty reply is replaced by a fixed placeholder before NUL
                        // stripping.
                        serialNumber = "0000";
                    }

                    // Embedded NUL characters are removed, so "12\0\0" becomes "12".
                    serialNumber = serialNumber.Replace("\0", string.Empty);

                    return serialNumber;
                }
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, "BrisaVoDevice2.GetSerialNumberFromDeviceOnComPort(): ");
                return null;
            }
        }
    }
}
