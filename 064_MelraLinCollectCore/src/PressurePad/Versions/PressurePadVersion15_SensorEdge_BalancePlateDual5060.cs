/*
 * Fixed description of a two-half BrisaVo-type SensorEdge plate reported as version 15 with enum
 * BP_Dual5060: a 32 × 32 grid over 50 × 60 cm, with garbage rows and columns included. Values are
 * set once in the constructor and served by get-only properties. The exception is Layout, which is
 * settable and stays at its default until a caller assigns it.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.PressurePad.Versions;

public sealed class PressurePadVersion15_SensorEdge_BalancePlateDual5060 : PressurePadVersion,
    IDualCombinedPressurePadVersion,
    IDualPressurePadVersion,
    IPressurePadVersion,
    IBrisaVoBalancePlate
{
    public PressurePadVersion15_SensorEdge_BalancePlateDual5060()
    {
        MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "SensorEdge Inc.";
        PressurePadNameManufacturer = "Balance Plate Dual";
        PressurePadManufacturer = "SensorEdge Inc.";
        InternalRows = 32; // *must* include garbage rows
        InternalColumns = 32;
        TotalArea = new Length2d(50.Centimeters(), 60.Centimeters()); // *must* include garbage columns
        LeftPadSensitiveAreaMargins = SIMargins.FromMillimeters(13, 13, 13, 13);
        RightPadSensitiveAreaMargins = SIMargins.FromMillimeters(13, 13, 13, 13);
        // Computed after both halves are set; each half keeps 13 mm on every side, and the halves
        // sit 1 cm apart.
        SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
        InternalGap = 1.Centimeters();
    }

    public BalancePlateVersionEnum BalancePlateVersion => BalancePlateVersionEnum.BP_Dual5060;

    /// <summary>
    /// Shares the same SensorEdge default filter object as the version 14 plate.
    /// </summary>
    public override PressureFilterConfig DefaultFilterConfig => SensorEdgePressureSensorDefaults.FilterConfig;

    public Length InternalGap { get; }

    public DualPressurePadLayout Layout { get; set; }
    public SIMargins LeftPadSensitiveAreaMargins { get; }
    public SIMargins RightPadSensitiveAreaMargins { get; }

    public override int Version => 15;

    public override Length2d TotalArea { get; }

    public override SIMargins SensitiveAreaMargins { get; }

    public override int InternalRows { get; }

    public override int InternalColumns { get; }
}
