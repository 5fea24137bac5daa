/*
 * Describes version 3, a two-pad layout with a 481.5 by 483 mm area per the TotalArea value and a
 * 32 by 32 internal grid. It keeps separate left and right pad margins and merges them into
 * SensitiveAreaMargins. Because it implements IDualPressurePadVersion, the base CellSpacing crops
 * with the left pad's margins, not the combined ones.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion03_BrisaVo10_TwoPads_980By500 : PressurePadVersion, IDualPressurePadVersion
{
    public override PressureFilterConfig DefaultFilterConfig { get; } = new(new PressureNoiseFilterConfig(PressureNoiseFilterTypeEnum.AreaNoiseFilter2D, 200, 1308, 1, 0.03));
    public PressurePadVersion03_BrisaVo10_TwoPads_980By500()
    {
        MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "WizData Systems Inc.";

        PressurePadNameManufacturer = "WizData 32x64 PCB";
        PressurePadManufacturer = "WizData Systems Inc.";

        TotalArea = Length2d.FromMillimeters(481.5, 483);
        LeftPadSensitiveAreaMargins = SIMargins.FromMillimeters(8, 8, 6.5, 8);// left, top, right, bottom
        RightPadSensitiveAreaMargins = SIMargins.FromMillimeters(6.5, 8, 8, 8);// left, top, right, bottom
        // Both pad margins are assigned before this line because Combine reads them.
        SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
    }
    /// <summary>
    /// Versions 3 and 4 differ only in revision string and this number, which the base class uses
    /// for equality.
    /// </summary>
    public override int Version => 3;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(481.5, 483);
    public override SIMargins SensitiveAreaMargins { get; }
    public override int InternalRows { get; } = 32;

    public override int InternalColumns { get; } = 32;

    public SIMargins LeftPadSensitiveAreaMargins { get; }
    public SIMargins RightPadSensitiveAreaMargins { get; }
}
