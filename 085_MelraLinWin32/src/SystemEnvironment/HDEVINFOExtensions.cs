using System;
using System.Runtime.InteropServices;
using System.Text;
using MelraLin.Win32.Interop.Win32;
using MotionCatalyst.Logging;
using Vanara.PInvoke;
using static Vanara.PInvoke.SetupAPI;

namespace MelraLin.Win32.SystemEnvironment;

/// <summary>
/// Provides extension utility methods for HDEVINFO
/// </summary>
public static class HDEVINFOExtensions
{
  private const int MAX_DEVICE_ID_SIZE = 260;

  /// <summary>
  /// Retrieve a device property using SetupDiGetDeviceRegistryProperty.
  /// </summary>
  /// <param name="deviceInfoSet">The DeviceInfoSet pointer for the device</param>
  /// <param name="did">The new SP_DEVINFO_DATA for the device</param>
  /// <param name="property">The device property</param>
  /// <param name="propertyValue">The value of the specified property of the device</param>
  /// <param name="logErrors">Specify to log any garbage</param>
  /// <param name="defaultValue">Specify a default value if property was not found. Pass a string.Empty to return an empty string.</param>
  /// <returns>True if the operation completed successfully</returns>
  public static bool GetDeviceProperty(this HDEVINFO deviceInfoSet, ref SP_DEVINFO_DATA did, SPDRP property, out string propertyValue, bool logErrors, string defaultValue)
  {
    try
    {
      // Any exception leaves propertyValue set to defaultValue and makes the method return false.
      propertyValue = Win32.Interop.Win32.SetupAPI.GetStringProperty(deviceInfoSet, did, property);
    }
    catch (Exception ex)
    {
      propertyValue = defaultValue;
      if (logErrors) Log.Model.Warn(ex, "SetupDiGetDeviceRegistryProperty failed");
      return false;
    }

    return true;
  }

  public static bool GetDeviceInstanceId(this HDEVINFO deviceInfoSet, SP_DEVINFO_DATA da, out string value, string defaultValue)
  {
    // The buffer and the size passed in are both MAX_DEVICE_ID_SIZE characters, so longer ids make
    // the call fail.
    var stringBuilder = new StringBuilder(MAX_DEVICE_ID_SIZE);
    if (!SetupDiGetDeviceInstanceId(deviceInfoSet, ref da, stringBuilder, MAX_DEVICE_ID_SIZE, out _))
    {
      // Must be read immediately after the failed call, before anything else can overwrite the
      // last error.
      var errorCode = Marshal.GetLastWin32Error();
      // An error code of zero is not logged, but the call is still reported as failed.
      if (errorCode != 0L) Log.Model.Warn("SetupDiGetDeviceInstanceId error code: " + errorCode);
      value = defaultValue;
      return false;
    }

    value = stringBuilder.ToString();
    return true;
  }
}
