/*
 * Settings-friendly form of a force plate zero level. Per-channel zero values sit in a plain list,
 * wrapped with a device id, device type and UTC edit time. The result can be compared with a force
 * plate identifier by its string id.
 */
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Collect.Core.ForcePlate
{
  public sealed class ForcePlateZeroLevelDataForSettings
  {
    public List<ChannelZeroValue> ZeroValues;

    public ForcePlateZeroLevelDataForSettings()
    {
      ZeroValues = new List<ChannelZeroValue>();
    }

    public ForcePlateZeroLevelDataForSettings(List<ChannelZeroValue> zeroValues)
      : this()
    {
      // Replaces the empty list from this() with the caller's list itself; no copy is made.
      ZeroValues = zeroValues;
    }

    public ForcePlateZeroLevelDataForSettings(RawForceSample zeroSample)
      : this()
    {
      // Builds one ChannelZeroValue per channel index, in the sample's order, reading each value
      // through the sample's indexer.
      ZeroValues = zeroSample.ChannelIndices
        .Select(v => new ChannelZeroValue(v, zeroSample[v]))
        .ToList();
    }
  }

  public sealed class ForcePlateZeroLevelInfoForSettings
    : ZeroLevelInfo<ForcePlateZeroLevelDataForSettings, string, ForcePlateDeviceType>
    , IEquatable<ForcePlateIdentifier>
  {
    public ForcePlateZeroLevelInfoForSettings() { }

    public ForcePlateZeroLevelInfoForSettings(DateTime lastEditedUtc, ForcePlateZeroLevelDataForSettings zeroData, IHardwareDeviceIdentifier<string, ForcePlateDeviceType> deviceId)
      : base(lastEditedUtc, zeroData, deviceId.ToStringId(), deviceId.Type)
    {
    }

    public bool Equals(ForcePlateIdentifier other)
    {
      // A null identifier is never equal; otherwise the stored id is compared with the
      // identifier's string form.
      return (other != null)
        ? DeviceId.Equals(other.ToStringId())
        : false;
    }
  }
}
