/*
 * Describes version 4, a two-pad model at revision 1.2. It shares version 3's 481.5 by 483 mm
 * area, 32 by 32 grid, filter settings and left and right margins, and merges the two margin sets
 * into SensitiveAreaMargins.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion04_BrisaVo12_TwoPads_980By500 : PressurePadVersion, IDualPressurePadVersion
{
  public override PressureFilterConfig DefaultFilterConfig { get; } = new(new PressureNoiseFilterConfig(PressureNoiseFilterTypeEnum.AreaNoiseFilter2D, 200, 1308, 1, 0.03));
  public PressurePadVersion04_BrisaVo12_TwoPads_980By500()
  {
    MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
    MeasurementDeviceRevision = "1.2";
    MeasurementDeviceManufacturer = "WizData Systems Inc.";

    PressurePadNameManufacturer = "WizData 32x64 PCB";
    PressurePadManufacturer = "WizData Systems Inc.";

    TotalArea = Length2d.FromMillimeters(481.5, 483);
    // With 8 mm left and 6.5 mm right, the left pad's sensitive width is 481.5 - 14.5 = 467 mm.
    // Base CellSpacing therefore gives 467/32 = 14.59375 mm per column, and the same per row, from
    // 483 - 16.
    LeftPadSensitiveAreaMargins = SIMargins.FromMillimeters(8, 8, 6.5, 8);// left, top, right, bottom
    RightPadSensitiveAreaMargins = SIMargins.FromMillimeters(6.5, 8, 8, 8);// left, top, right, bottom
    // This runs only after both pad margins are set, since Combine takes them as input.
    SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
  }
  public override int Version => 4;

  public override Length2d TotalArea { get; } = Length2d.FromMillimeters(481.5, 483);
  public override SIMargins SensitiveAreaMargins { get; }
  public override int InternalRows { get; } = 32;

  public override int InternalColumns { get; } = 32;

  public SIMargins LeftPadSensitiveAreaMargins { get; }
  public SIMargins RightPadSensitiveAreaMargins { get; }
}
