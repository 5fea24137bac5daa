/*
 * Fixed geometry and identity for a two-half BrisaVo-type plate with a 32 × 32 grid, set once in
 * the constructor and exposed through get-only properties. Each half has 13 mm margins on all four
 * sides, the halves sit 1 cm apart, and the default filter is the shared SensorEdge configuration.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.PressurePad.Versions;

/// <summary>
/// Describes the SensorEdge 49 x 51.5 cm dual balance plate, reported as version 14 and handled as
/// a combined dual BrisaVo plate.
/// </summary>
public sealed class PressurePadVersion14_SensorEdge_BalancePlateDual4951 : PressurePadVersion, IDualCombinedPressurePadVersion, IDualPressurePadVersion, IPressurePadVersion, IBrisaVoBalancePlate
{
    public PressurePadVersion14_SensorEdge_BalancePlateDual4951()
    {
        MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "SensorEdge Inc.";
        PressurePadNameManufacturer = "Balance Plate Dual";
        PressurePadManufacturer = "SensorEdge Inc.";
        // The grid counts and TotalArea describe the same extent, garbage columns included, so
        // they go together when either is changed.
        InternalRows = 32;
        InternalColumns = 32;
        TotalArea = new Length2d(49.Centimeters(), 51.5.Centimeters()); // *must* include garbage columns
        LeftPadSensitiveAreaMargins = SIMargins.FromMillimeters(13, 13, 13, 13);
        RightPadSensitiveAreaMargins = SIMargins.FromMillimeters(13, 13, 13, 13);
        // The combined margins are computed once from both halves, so this line must run after
        // both half margins are assigned.
        SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
        InternalGap = 1.Centimeters();
    }

    public BalancePlateVersionEnum BalancePlateVersion => BalancePlateVersionEnum.BP_Dual4951;

    public override PressureFilterConfig DefaultFilterConfig => SensorEdgePressureSensorDefaults.FilterConfig;

    public Length InternalGap { get; }

    public override int Version => 14;

    public override Length2d TotalArea { get; }

    public override SIMargins SensitiveAreaMargins { get; }

    public override int InternalRows { get; }

    public override int InternalColumns { get; }

    public SIMargins LeftPadSensitiveAreaMargins { get; }

    public SIMargins RightPadSensitiveAreaMargins { get; }
}
