/*
 * Looks up the driver service name of one device by enumerating present devices from the "USB"
 * enumerator across all setup classes. It compares each device's instance id to the requested one,
 * ignoring case, and reads the service property of the first match. It returns null when the
 * device list is invalid, nothing matches, the property is not a string, or any call throws.
 */
using System;
using MotionCatalyst.Logging;
using Vanara.PInvoke;

namespace MelraLin.Win32.SystemEnvironment;

public sealed class SetupApiDeviceDriverInspector : IDeviceDriverInspector
{
  public string GetDriverServiceName(string deviceInstanceId)
  {
    try
    {
      using (var HDEVINFO = SetupAPI.SetupDiGetClassDevs(IntPtr.Zero, "USB", HWND.NULL, SetupAPI.DIGCF.DIGCF_PRESENT | SetupAPI.DIGCF.DIGCF_ALLCLASSES))
      {
        if (HDEVINFO.IsInvalid)
        {
          return null;
        }
      
        foreach (var deviceInfo in SetupAPI.SetupDiEnumDeviceInfo(HDEVINFO))
        {
          // Devices whose instance id cannot be read are skipped rather than ending the search.
          if (HDEVINFOExtensions.GetDeviceInstanceId(HDEVINFO, deviceInfo, out var instanceId, string.Empty) && string.Equals(instanceId, deviceInstanceId, StringComparison.OrdinalIgnoreCase))
          {
            return SetupAPI.SetupDiGetDeviceProperty(HDEVINFO, deviceInfo, SetupAPI.DEVPKEY_Device_Service, out var propertyValue) ? propertyValue as string : null;
          }
        }
      }
    }
    catch (Exception ex)
    {
      // Failures are only logged at debug level, and the method falls through to return null.
      Log.Model.Debug(ex, "Could not read the driver of a USB device.");
    }
    return null;
  }
}
