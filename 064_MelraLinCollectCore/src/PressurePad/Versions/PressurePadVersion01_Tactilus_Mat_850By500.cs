/*
 * Describes the 32 by 32 mat of pressure-pad version 1. It sets the device and manufacturer
 * strings, an 840 by 490 mm total area with 15 mm margins on every side, and a default area noise
 * filter. The base class derives cell size and equality from these values.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion01_Tactilus_Mat_850By500 : PressurePadVersion
{
    public override PressureFilterConfig DefaultFilterConfig { get; } = new(new PressureNoiseFilterConfig(PressureNoiseFilterTypeEnum.AreaNoiseFilter2D, 103, 1000, 1, 0.07));
    public PressurePadVersion01_Tactilus_Mat_850By500()
    {
        MeasurementDeviceType = PressurePadDeviceType.Tactilus;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "Sensor Products Inc.";

        PressurePadNameManufacturer = "SPI 32x32 850x500mm";
        PressurePadManufacturer = "Sensor Products Inc.";
    }
    /// <summary>
    /// Equality and hashing in the base class use only this number, so it must stay distinct from
    /// every other version's number.
    /// </summary>
    public override int Version => 1;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(840, 490);
    public override SIMargins SensitiveAreaMargins { get; } = SIMargins.FromMillimeters(15, 15, 15, 15);

    public override int InternalRows { get; } = 32;

    public override int InternalColumns { get; } = 32;
}
