using System;
using System.Collections.Generic;

namespace MelraLin.Win32.SystemEnvironment;

/// <summary>
/// Information about a single device provided from SetupApi.
/// </summary>
public sealed class VirtualComPortDeviceInfo : DeviceInfo
{
  public readonly string ComPort;

  /// <summary>
  /// Copy constructor for logic conversion of DeviceInfo to VirtualComPortDeviceInfo without juggling members manually assigning each.
  /// </summary>
  /// <param name="device">Automatically juggles each member from the base to the derived member</param>
  /// <param name="comPort">Manually assigns the incoming param.</param>
  public VirtualComPortDeviceInfo(DeviceInfo device, string comPort) : base(device.FriendlyName, device.Description, device.Class, device.ClassGuid, device.DeviceInstanceId, new List<Guid> { device.ClassGuid })
  {
    ComPort = comPort ?? throw new ArgumentNullException(nameof(comPort));
  }
}
