/*
 * Describes version 7, a 40-row by 64-column pad with an 860 by 510 mm total area and a default
 * area noise filter. It has 50 mm margins on the left, top and bottom and none on the right.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion07_ZebrisFdmgs_SAMBalanceLab_860By510 : PressurePadVersion
{
    public override PressureFilterConfig DefaultFilterConfig { get; } = new(new PressureNoiseFilterConfig(PressureNoiseFilterTypeEnum.AreaNoiseFilter2D, 0, 0, 1, 0.03));
    public PressurePadVersion07_ZebrisFdmgs_SAMBalanceLab_860By510()
    {
        MeasurementDeviceType = PressurePadDeviceType.Zebris;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "Zebris Medical GmbH";

        PressurePadNameManufacturer = "zebris FDM-GS";
        PressurePadManufacturer = MeasurementDeviceManufacturer;

        InternalRows = 40;
        InternalColumns = 64;
        TotalArea = Length2d.FromMillimeters(860, 510);
        // Removing 50 mm of width and 100 mm of height leaves 810 by 410 mm. That gives cells
        // 810/64 = 12.65625 mm wide and 410/40 = 10.25 mm tall.
        SensitiveAreaMargins = SIMargins.FromMillimeters(50, 50, 0, 50);
    }

    /// <summary>
    /// Used alone by base-class equality and hashing.
    /// </summary>
    public override int Version => 7;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(860, 510);

    public override SIMargins SensitiveAreaMargins { get; } = SIMargins.FromMillimeters(50, 50, 0, 50);

    public override int InternalRows { get; } = 40;

    public override int InternalColumns { get; } = 64;
}
