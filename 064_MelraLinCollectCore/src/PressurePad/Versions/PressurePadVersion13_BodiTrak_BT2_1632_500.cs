/*
 * Describes version 13, a 16-row by 32-column pad with a 940 by 470 mm area and no margins. It
 * uses the automatic baseline default with no noise or threshold filter.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion13_BodiTrak_BT2_1632_500 : PressurePadVersion
{
    public override PressureFilterConfig DefaultFilterConfig { get; } = new(BaselineConfig.AutoDefault, PressureNoiseFilterConfig.None, PressureThresholdFilterConfig.None);
    public PressurePadVersion13_BodiTrak_BT2_1632_500()
    {
        MeasurementDeviceType = PressurePadDeviceType.T7;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "BodiTrak";

        PressurePadNameManufacturer = "BT2-1632-500";
        PressurePadManufacturer = MeasurementDeviceManufacturer;

        InternalRows = 16;
        InternalColumns = 32;
        TotalArea = Length2d.FromMillimeters(940, 470);
        // With zero margins, cells are 940/32 = 29.375 mm wide and 470/16 = 29.375 mm tall, so
        // they are square.
        SensitiveAreaMargins = SIMargins.FromMillimeters(0, 0, 0, 0);
    }

    /// <summary>
    /// This number alone decides base-class equality and hashing.
    /// </summary>
    public override int Version => 13;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(940, 470);

    public override SIMargins SensitiveAreaMargins { get; } = SIMargins.FromMillimeters(0, 0, 0, 0);

    public override int InternalRows { get; } = 16;

    public override int InternalColumns { get; } = 32;
}
