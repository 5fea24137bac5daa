/*
 * Holds one device layout as a mutable value: its name, device id, sensor plate version, three
 * orientation angles, rotation, gap and anchor type, plus three members that XML serialization
 * skips.
 */
using System.Xml.Serialization;
using UnitsNet;

namespace TelnoRen.Model.Hardware.DeviceLayout;

/// <summary>
/// The explicit get/set properties below take their starting values from the positional parameters,
/// so XmlSerializer, which needs settable public members, can fill them.
/// </summary>
public record struct LayoutInfo(string LayoutName, Guid LayoutDeviceId, int SensorPlateVersion, Angle OrientationForceFront, Angle OrientationForceBack, Angle OrientationPressure, Angle Rotation, Length Gap, AnchorTypeEnum AnchorType)
{
    public string LayoutName { get; set; } = LayoutName;
    public Guid   LayoutDeviceId { get; set; } = LayoutDeviceId;
    public int    SensorPlateVersion { get; set; } = SensorPlateVersion;
    public Angle  OrientationForceFront { get; set; } = OrientationForceFront;
    public Angle  OrientationForceBack { get; set; } = OrientationForceBack;
    public Angle  OrientationPressure { get; set; } = OrientationPressure;
    public Angle  Rotation { get; set; } = Rotation;
    public Length Gap { get; set; } = Gap;
    public AnchorTypeEnum AnchorType { get; set; } = AnchorType;

    /// <summary>
    /// Not written to XML, and null until assigned, so readers must check before indexing.
    /// </summary>
    [XmlIgnore] public Angle[] OrientationForces { get; set; } = null;
    [XmlIgnore] public Angle[] TiltAngles { get; set; } = null;
    [XmlIgnore] public Length LateralGap { get; set; } = default;
}
