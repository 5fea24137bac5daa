/*
 * Fixed description of a SensorEdge BrisaVo-type two-half plate reported as version 17, set once
 * in the constructor and exposed read-only. Unlike the balance plates, it records a 32-column
 * frame of which only a 16-column sensitive band is used. It also keeps a MaximumGap of 21.59 cm
 * next to a zero internal gap.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.PressurePad.Versions;

public sealed class PressurePadVersion17_SensorEdge_DualPressurePlate : PressurePadVersion,
    IPressurePadVersionWithInsensitiveArea,
    IBrisaVoBalancePlate,
    IDualPressurePadMat,
    IDualCombinedPressurePadVersion,
    IDualPressurePadVersion,
    IPressurePadVersion
{
    public PressurePadVersion17_SensorEdge_DualPressurePlate()
    {
        MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "SensorEdge Inc.";
        PressurePadNameManufacturer = "Dynamix Duo";
        PressurePadManufacturer = "SensorEdge Inc.";
        InternalRows = 32;
        InternalColumns = 16; // *must* include any garbage columns
        // Read with both ends inclusive, 8 through 23 gives 23 - 8 + 1 = 16 columns, the
        // InternalColumns count, out of TotalColumns = 32.
        SensitiveAreaColumns = (8, 23);
        TotalColumns = 32;
        TotalArea = new Length2d(32.4.Centimeters(), 52.4.Centimeters());
        LeftPadSensitiveAreaMargins =
            SIMargins.FromCentimeters(2.99, 3, 2.99, 8);
        RightPadSensitiveAreaMargins =
            SIMargins.FromCentimeters(2.99, 3, 2.99, 8);
        // Built from both halves after they are set; here the margins are given in centimetres,
        // with the same values on each half.
        SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
        InternalGap = 0.Millimeters();
        MaximumGap = 21.59.Centimeters();
    }
    public BalancePlateVersionEnum BalancePlateVersion => BalancePlateVersionEnum.BP_DualPressurePlate;

    public override PressureFilterConfig DefaultFilterConfig => SensorEdgePressureSensorDefaults.FilterConfig;

    public Length InternalGap { get; }

    public override int Version => 17;

    public override Length2d TotalArea { get; }

    public override SIMargins SensitiveAreaMargins { get; }

    public override int InternalRows { get; }

    public override int InternalColumns { get; }
    public SIMargins LeftPadSensitiveAreaMargins { get; }
    public SIMargins RightPadSensitiveAreaMargins { get; }
    public (int start, int end) SensitiveAreaColumns { get; }
    public int TotalColumns { get; }

    public Length MaximumGap { get; }
}
