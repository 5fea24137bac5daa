/*
 * Defines versions 8 and 9, two 16-row pads that differ in column count and size. Both have zero
 * margins, so the sensitive area is the whole total area and base CellSpacing is simply area
 * divided by grid. Their default filter config sets an automatic baseline and explicitly selects
 * no noise or threshold filter, unlike the mats that default to an area noise filter.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion08_BodiTrak_16By25 : PressurePadVersion
{
    public override PressureFilterConfig DefaultFilterConfig { get; } = new(BaselineConfig.AutoDefault, PressureNoiseFilterConfig.None, PressureThresholdFilterConfig.None);
    public PressurePadVersion08_BodiTrak_16By25()
    {
        MeasurementDeviceType = PressurePadDeviceType.T7;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "BodiTrak";

        PressurePadNameManufacturer = "BodiTrak (16x25)";
        PressurePadManufacturer = MeasurementDeviceManufacturer;

        InternalRows = 16;
        InternalColumns = 25;
        // Zero margins make the cells 710/25 = 28.4 mm wide and 455/16 = 28.4375 mm tall.
        TotalArea = Length2d.FromMillimeters(710, 455);
        SensitiveAreaMargins = SIMargins.FromMillimeters(0, 0, 0, 0);
    }

    /// <summary>
    /// Must differ from every other version, since base Equals and GetHashCode use only this value.
    /// </summary>
    public override int Version => 8;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(710, 455);

    public override SIMargins SensitiveAreaMargins { get; } = SIMargins.FromMillimeters(0, 0, 0, 0);

    public override int InternalRows { get; } = 16;

    public override int InternalColumns { get; } = 25;
}

/// <summary>
/// Same as version 8 except for 27 columns, a 756 by 448 mm area, its name string and Version 9.
/// </summary>
public sealed class PressurePadVersion09_BodiTrak_16By27 : PressurePadVersion
{
    public override PressureFilterConfig DefaultFilterConfig { get; } = new(BaselineConfig.AutoDefault, PressureNoiseFilterConfig.None, PressureThresholdFilterConfig.None);
    public PressurePadVersion09_BodiTrak_16By27()
    {
        MeasurementDeviceType = PressurePadDeviceType.T7;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "BodiTrak";

        PressurePadNameManufacturer = "BodiTrak (16x27)";
        PressurePadManufacturer = MeasurementDeviceManufacturer;

        InternalRows = 16;
        InternalColumns = 27;
        // Zero margins give exactly 756/27 = 28 mm per column and 448/16 = 28 mm per row.
        TotalArea = Length2d.FromMillimeters(756, 448);
        SensitiveAreaMargins = SIMargins.FromMillimeters(0, 0, 0, 0);
    }

    public override int Version => 9;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(756, 448);

    public override SIMargins SensitiveAreaMargins { get; } = SIMargins.FromMillimeters(0, 0, 0, 0);

    public override int InternalRows { get; } = 16;

    public override int InternalColumns { get; } = 27;
}
