/*
 * Describes version 11, Balance Plate 3s. Its geometry, margins, grid and SensorEdge filter
 * defaults are identical to version 10's. Only the pad name, the BP3s balance plate value and the
 * version number differ.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion11_SensorEdge_BalancePlate3s : PressurePadVersion, IDualPressurePadVersion, IBrisaVoBalancePlate
{
  public PressurePadVersion11_SensorEdge_BalancePlate3s()
  {
    MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
    MeasurementDeviceRevision = "";
    MeasurementDeviceManufacturer = "SensorEdge Inc.";

    PressurePadNameManufacturer = "Balance Plate 3s";
    PressurePadManufacturer = "SensorEdge Inc.";

    InternalRows = 32;
    InternalColumns = 32;
    TotalArea = Length2d.FromMillimeters(481.5, 483);
    LeftPadSensitiveAreaMargins = SIMargins.FromMillimeters(8, 8, 6.5, 8);// left, top, right, bottom
    RightPadSensitiveAreaMargins = SIMargins.FromMillimeters(6.5, 8, 8, 8);// left, top, right, bottom
    // The combined margins are built after both pad margins exist. Base CellSpacing ignores this
    // value for dual pads and uses the left margins instead.
    SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
  }

  /// <summary>
  /// BP3s is the only property besides Version and the name string that separates this class from
  /// version 10.
  /// </summary>
  public BalancePlateVersionEnum BalancePlateVersion { get { return BalancePlateVersionEnum.BP3s; } }

  public override PressureFilterConfig DefaultFilterConfig => SensorEdgePressureSensorDefaults.FilterConfig;

  /// <summary>
  /// The base class treats two versions as equal when this number matches.
  /// </summary>
  public override int Version => 11;

  public override Length2d TotalArea { get; } = Length2d.FromMillimeters(481.5, 483);
  public override SIMargins SensitiveAreaMargins { get; }
  public override int InternalRows { get; } = 32;

  public override int InternalColumns { get; } = 32;

  public SIMargins LeftPadSensitiveAreaMargins { get; }
  public SIMargins RightPadSensitiveAreaMargins { get; }
}
