/*
 * Describes version 12, Balance Plate 3 XL, a two-pad 32 by 32 model. Its total area is given in
 * inches through the UnitsNet extensions, with 1 mm margins on every side of both pads. It reads
 * the shared SensorEdge default filter config.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion12_SensorEdge_BalancePlate3XL : PressurePadVersion, IDualPressurePadVersion, IBrisaVoBalancePlate
{
  public PressurePadVersion12_SensorEdge_BalancePlate3XL()
  {
    MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
    MeasurementDeviceRevision = "";
    MeasurementDeviceManufacturer = "SensorEdge Inc.";

    PressurePadNameManufacturer = "Balance Plate 3 XL";
    PressurePadManufacturer = "SensorEdge Inc.";

    InternalRows = 32;
    InternalColumns = 32;
    // TotalArea has no initializer, so this assignment is its only value. 29 by 22 inches is 736.6
    // by 558.8 mm.
    TotalArea = new Length2d(29.Inches(), 22.Inches());
    LeftPadSensitiveAreaMargins = SIMargins.FromMillimeters(1, 1, 1, 1);// left, top, right, bottom
    RightPadSensitiveAreaMargins = SIMargins.FromMillimeters(1, 1, 1, 1);// left, top, right, bottom
    // With 1 mm per side, the left pad's sensitive area is 734.6 by 556.8 mm. Base CellSpacing
    // then gives 22.95625 by 17.4 mm cells.
    SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
  }

  public BalancePlateVersionEnum BalancePlateVersion { get { return BalancePlateVersionEnum.BP3XL; } }

  public override PressureFilterConfig DefaultFilterConfig => SensorEdgePressureSensorDefaults.FilterConfig;

  /// <summary>
  /// Base equality and hashing compare only this number.
  /// </summary>
  public override int Version => 12;

  public override Length2d TotalArea { get; }
  public override SIMargins SensitiveAreaMargins { get; }
  public override int InternalRows { get; } = 32;

  public override int InternalColumns { get; } = 32;

  public SIMargins LeftPadSensitiveAreaMargins { get; }
  public SIMargins RightPadSensitiveAreaMargins { get; }
}
