/*
 * Zero-level record that pairs a raw zero frame with the device identifier and type it belongs to,
 * plus a UTC edit time. Each constructor passes its values straight to the generic base.
 */
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Collect.HardwareVersions;
using System;

namespace MelraLin.Collect.Core.ForcePlate
{
  public sealed class ForcePlateZeroLevelInfo : ZeroLevelInfo<RawForceZeroFrame, string, ForcePlateDeviceType>
  {
    public ForcePlateZeroLevelInfo() { }

    /// <summary>
    /// Unpacks the identifier object into its Identifier and Type before handing them to the base.
    /// </summary>
    public ForcePlateZeroLevelInfo(DateTime lastEditedUtc, RawForceZeroFrame zeroData, IHardwareDeviceIdentifier<string, ForcePlateDeviceType> deviceId)
      : base(lastEditedUtc, zeroData, deviceId.Identifier, deviceId.Type)
    {
    }

    public ForcePlateZeroLevelInfo(DateTime lastEditedUtc, RawForceZeroFrame zeroSetFrame, string deviceId, ForcePlateDeviceType deviceType)
      : base(lastEditedUtc, zeroSetFrame, deviceId, deviceType)
    {
    }
  }
}
