/*
 * Describes sensor plate version 41: two identical 35.052 by 40.132 cm force plates laid side by
 * side in a 70.104 by 40.132 cm virtual area, with no pressure pad. The constructor fills both
 * plate sizes, and the type supplies fixed GUIDs for the named layouts and for the front and back
 * plate positions. It also sets a zero internal gap and the 22 cm MaximumGap that GetPlatePosition
 * compares against.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion41_AxioForceLaunchPadLiteDual : DualForceSensorPlateVersion,
    IDualSensorWithCustomGap
{
    public SensorPlateVersion41_AxioForceLaunchPadLiteDual()
        : base(
            version: 41,
            name: "Dual Force Plates Lite",
            releaseDate: new DateTime(2025, 1, 12),
            virtualDimensions: MotionCatalyst.DomainModel.Types.Length2d.FromCentimeters(70.104, 40.132),
            forcePlate: new ForcePlateVersion13_AxioForce_LaunchPadLite_Dual(),
            pressurePad: null,
            isAvailableToUser: true)
    {
        // Each plate takes half the virtual width: 2 × 35.052 = 70.104 cm, which matches the zero
        // InternalGap below.
        var forcePlateSize = MotionCatalyst.DomainModel.Types.Length2d.FromCentimeters(35.052, 40.132);
        FrontForcePlateSize = new OrientedSize(forcePlateSize);
        BackForcePlateSize = new OrientedSize(forcePlateSize);
    }

    /// <summary>
    /// There are two named layouts, Standard and Rotated. GetDeviceLayoutIds returns these only
    /// when the version is an ISensorPlateWithLayout; otherwise it hashes a single Default id.
    /// </summary>
    public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new()
    {
        new DeviceLayoutWithName("Standard", Guid.Parse("80230D65-7D68-4826-9C23-AD02E327ACCC"))
        , new DeviceLayoutWithName("Rotated", Guid.Parse("527E9EEA-EB99-4836-8A4C-D4A735F2F4FA"))
    };

    public override Guid LayoutBackForcePlateId { get; } = Guid.Parse("F9EBD184-15C9-4F8E-8C11-FA5F2602DB38");
    public override Guid LayoutFrontForcePlateId { get; } = Guid.Parse("F95C6D3E-59FF-4123-BBA3-A5FF11EA2483");

    public override OrientedSize BackForcePlateSize { get; }
    public override OrientedSize FrontForcePlateSize { get; }

    public override Length InternalGap { get; } = Length.FromCentimeters(0);
    /// <summary>
    /// GetPlatePosition reports Wide only when a gap's numeric Value equals 22. A null or zero gap
    /// gives Narrow, and any other gap gives Custom.
    /// </summary>
    public Length MaximumGap { get; } = Length.FromCentimeters(22);
    public override bool HasIndependentDeviceClocks => true;
    public override string LayoutIdSeed => "Dual AxioForce Launch Pad Lite";
}
