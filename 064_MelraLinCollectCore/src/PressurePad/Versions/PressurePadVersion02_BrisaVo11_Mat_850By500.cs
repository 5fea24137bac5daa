/*
 * Describes pressure-pad version 2, a 32 by 32 mat with an 850 by 500 mm total area, 15 mm margins
 * on all sides and its own area noise filter parameters.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion02_BrisaVo11_Mat_850By500 : PressurePadVersion
{
    public override PressureFilterConfig DefaultFilterConfig { get; } = new(new PressureNoiseFilterConfig(PressureNoiseFilterTypeEnum.AreaNoiseFilter2D, 201, 1006, 1, 0.04));
    public PressurePadVersion02_BrisaVo11_Mat_850By500()
    {
        MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
        MeasurementDeviceRevision = "1.1";
        MeasurementDeviceManufacturer = "WizData Systems Inc.";

        PressurePadNameManufacturer = "SPI 32x32 850x500mm";
        PressurePadManufacturer = "Sensor Products Inc.";
    }
    /// <summary>
    /// The base Equals and GetHashCode compare only this number.
    /// </summary>
    public override int Version => 2;

    /// <summary>
    /// With the 30 mm of margins taken off each axis, base CellSpacing gives 820/32 = 25.625 mm per
    /// column and 470/32 = 14.6875 mm per row.
    /// </summary>
    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(850, 500);
    public override SIMargins SensitiveAreaMargins { get; } = SIMargins.FromMillimeters(15, 15, 15, 15);

    public override int InternalRows { get; } = 32;

    public override int InternalColumns { get; } = 32;
}
