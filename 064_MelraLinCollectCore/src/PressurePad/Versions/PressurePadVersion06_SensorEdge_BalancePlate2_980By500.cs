/*
 * Gives version 6 the same two-pad geometry as versions 3 and 4: a 481.5 by 483 mm area, a 32 by
 * 32 grid, and left and right margins combined into SensitiveAreaMargins. Its filter settings are
 * not its own but are read from SensorEdgePressureSensorDefaults. As a dual version, its cell size
 * comes from the left pad's margins.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;

namespace MelraLin.Collect.Core.PressurePad.Versions;
/// <summary>
/// Balance Plate 2: a two-pad model that reports BP2 through IBrisaVoBalancePlate.
/// </summary>
public sealed class PressurePadVersion06_SensorEdge_BalancePlate2_980By500 : PressurePadVersion, IDualPressurePadVersion, IBrisaVoBalancePlate
{
#pragma warning disable CS0618 // Type or member is obsolete
    public PressurePadVersion06_SensorEdge_BalancePlate2_980By500()
    {
        MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
        MeasurementDeviceRevision = "1.2";
        MeasurementDeviceManufacturer = "WizData Systems Inc.";

        PressurePadNameManufacturer = "WizData 32x64 standalone";
        PressurePadManufacturer = "WizData Systems Inc.";

        InternalRows = 32;
        InternalColumns = 32;
        TotalArea = Length2d.FromMillimeters(481.5, 483);
        LeftPadSensitiveAreaMargins = SIMargins.FromMillimeters(8, 8, 6.5, 8);// left, top, right, bottom
        RightPadSensitiveAreaMargins = SIMargins.FromMillimeters(6.5, 8, 8, 8);// left, top, right, bottom
        SensitiveAreaMargins = SIMargins.Combine(LeftPadSensitiveAreaMargins, RightPadSensitiveAreaMargins);
    }
#pragma warning restore CS0618 // Type or member is obsolete
    public BalancePlateVersionEnum BalancePlateVersion { get { return BalancePlateVersionEnum.BP2; } }

    /// <summary>
    /// Being expression-bodied, this re-reads SensorEdgePressureSensorDefaults.FilterConfig on
    /// every access and stores nothing per instance. Versions 10, 11 and 12 return the same source.
    /// </summary>
    public override PressureFilterConfig DefaultFilterConfig => SensorEdgePressureSensorDefaults.FilterConfig;

    /// <summary>
    /// The base class compares versions by this number alone.
    /// </summary>
    public override int Version => 6;

    public override Length2d TotalArea { get; } = Length2d.FromMillimeters(481.5, 483);
    public override SIMargins SensitiveAreaMargins { get; }
    public override int InternalRows { get; } = 32;

    public override int InternalColumns { get; } = 32;

    public SIMargins LeftPadSensitiveAreaMargins { get; }
    public SIMargins RightPadSensitiveAreaMargins { get; }
}
