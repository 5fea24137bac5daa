/*
 * Describes sensor plate version 44: two force plates of the 900 by 900 version in a 181 by 90 cm
 * virtual area, with no pressure pad, shown to users. The width works out as 90 + 1 + 90 = 181 cm,
 * counting the 1 cm internal gap. Plate sizes come from the force plate's TotalArea, and a single
 * Default layout plus the two plate positions get fixed GUIDs.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion44_ForcePlateDual9090
    : DualForceSensorPlateVersion
{
    public SensorPlateVersion44_ForcePlateDual9090()
        : base(
            version: 44,
            name: "Dual Force Plates 9090",
            releaseDate: new DateTime(2026, 3, 5),
            virtualDimensions: Length2d.FromCentimeters(181, 90),
            forcePlate: new ForcePlateVersion10_Torbetro_900By900(),
            pressurePad: null,
            isAvailableToUser: true)
    {
        // Both sizes are read from ForcePlate.TotalArea instead of being written as centimetre
        // literals, so they follow whatever area the force plate version reports.
        FrontForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
        BackForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
    }

    /// <summary>
    /// There is only one named layout, so no Rotated variant is offered for this version.
    /// </summary>
    public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new()
    {
        new DeviceLayoutWithName("Default", Guid.Parse("A1B2C3D4-E5F6-4A7B-8C9D-0E1F2A3B4C5D")),
    };

    public override Guid LayoutBackForcePlateId { get; } = Guid.Parse("D4C3B2A1-6F5E-4B7A-9D8C-1E0F3A2B5C4D");
    public override Guid LayoutFrontForcePlateId { get; } = Guid.Parse("B2A1D4C3-5E6F-4A7B-8D9C-0F1E2B3A4D5C");

    public override Length InternalGap { get; } = Length.FromCentimeters(1);

    public override OrientedSize BackForcePlateSize { get; }
    public override OrientedSize FrontForcePlateSize { get; }

    /// <summary>
    /// This seed replaces Name whenever the extensions hash a layout id for this version.
    /// </summary>
    public override string LayoutIdSeed => "Dual Force Plate 9090";
}
