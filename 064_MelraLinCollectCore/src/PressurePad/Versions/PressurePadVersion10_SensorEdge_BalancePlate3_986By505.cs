/*
 * Describes version 10, Balance Plate 3. It shares the 481.5 by 483 mm two-pad geometry, 32 by 32
 * grid and left and right margins of version 6, and reads the same SensorEdge default filter
 * config. As an IDualPressurePadVersion, its base cell size uses the left pad margins only.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
public sealed class PressurePadVersion10_SensorEdge_BalancePlate3_986By505 : PressurePadVersion, IDualPressurePadVersion, IBrisaVoBalancePlate
{
    public PressurePadVersion10_SensorEdge_BalancePlate3_986By505()
    {
        MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "SensorEdge Inc.";

        PressurePadNameManufacturer = "Balance Plate 3";
        PressurePadManufacturer = "SensorEdge Inc.";

        InternalRows = 32;
        InternalColumns = 32;
        TotalArea = Length2d.FromMillimeters(481.5, 483);
        LeftPadSensitiveAreaMargins = SIMargins.FromMillimeters(8, 8, 6.5, 8);// left, top, right, bottom
        RightPadSensitiveAreaMargins = SIMargins.FromMillimeters(6.5, 8, 8, 8);// left, top, right, bottom
        // Combine reads both pad margins, so they are assigned first.
        SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
    }
    /// <summary>
    /// This value distinguishes the model among the IBrisaVoBalancePlate versions, because all four
    /// set BrisaVo as their device type.
    /// </summary>
    public BalancePlateVersionEnum BalancePlateVersion { get { return BalancePlateVersionEnum.BP3; } }

    public override PressureFilterConfig DefaultFilterConfig => SensorEdgePressureSensorDefaults.FilterConfig;

    /// <summary>
    /// Base equality and hashing rely solely on this number.
    /// </summary>
    public override int Version => 10;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(481.5, 483);
    public override SIMargins SensitiveAreaMargins { get; }
    public override int InternalRows { get; } = 32;

    public override int InternalColumns { get; } = 32;

    public SIMargins LeftPadSensitiveAreaMargins { get; }
    public SIMargins RightPadSensitiveAreaMargins { get; }
}
