/*
 * Describes version 5, a 40-row by 72-column pad with a 939 by 558 mm total area. Its margins are
 * uneven: 15 left, 20 top, 10 right and 30 bottom. Its default is an area noise filter.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion05_ZebrisFDMGP_1024By558 : PressurePadVersion
{
    public override PressureFilterConfig DefaultFilterConfig { get; } = new(new PressureNoiseFilterConfig(PressureNoiseFilterTypeEnum.AreaNoiseFilter2D, 0, 0, 1, 0.03));
    public PressurePadVersion05_ZebrisFDMGP_1024By558()
    {
        MeasurementDeviceType = PressurePadDeviceType.Zebris;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "Zebris Medical GmbH";

        PressurePadNameManufacturer = "zebris FDM-GP";
        PressurePadManufacturer = MeasurementDeviceManufacturer;

        InternalRows = 40;
        InternalColumns = 72;
        TotalArea = Length2d.FromMillimeters(939, 558);
        // Taking 25 mm off the width and 50 mm off the height leaves 914 by 508 mm. That gives
        // cells 914/72 ≈ 12.69 mm wide and 508/40 = 12.7 mm tall.
        SensitiveAreaMargins = SIMargins.FromMillimeters(15, 20, 10, 30);
    }

    /// <summary>
    /// This number alone drives base-class equality and hashing.
    /// </summary>
    public override int Version => 5;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(939, 558);

    public override SIMargins SensitiveAreaMargins { get; } = SIMargins.FromMillimeters(15, 20, 10, 30);

    public override int InternalRows { get; } = 40;

    public override int InternalColumns { get; } = 72;
}
