/*
 * Describes sensor plate version 45: a multi-force version with three 90 by 90 cm plates named
 * Back, FrontLeft and FrontRight, in a 90 by 180 cm virtual area with no pressure pad. Each plate
 * is listed as a descriptor with its own fixed layout GUID, and there is a single Embedded9090
 * layout. Plate counts and position ids for multi-force versions are taken from the ForcePlates
 * list.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion45_Baseball9090Embedded : MultiForceSensorPlateVersion
{
    public SensorPlateVersion45_Baseball9090Embedded()
        : base(
            version: 45,
            name: "Baseball 9090 Embedded",
            releaseDate: new DateTime(2026, 4, 10),
            virtualDimensions: Length2d.FromCentimeters(90, 180),
            forcePlate: new ForcePlateVersion10_Torbetro_900By900(),
            pressurePad: null,
            isAvailableToUser: true)
    {
    }

    /// <summary>
    /// The order here is Back, FrontLeft, FrontRight, and GetForcePlateLayoutPositionIds returns
    /// the layout ids in this same order for multi-force versions.
    /// </summary>
    public override IReadOnlyList<ForcePlateDescriptor> ForcePlates { get; } =
    [
        new ForcePlateDescriptor(
            BackPlateLayoutId,
            "Back",
            new OrientedSize(Length2d.FromCentimeters(90, 90))),
        new ForcePlateDescriptor(
            FrontLeftPlateLayoutId,
            "FrontLeft",
            new OrientedSize(Length2d.FromCentimeters(90, 90))),
        new ForcePlateDescriptor(
            FrontRightPlateLayoutId,
            "FrontRight",
            new OrientedSize(Length2d.FromCentimeters(90, 90)))
    ];

    public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new()
    {
        new DeviceLayoutWithName("Embedded9090", Guid.Parse("d4e6f8a0-5b7c-4d9e-bf3a-4b6c8d0e2f3a")),
    };

    /// <summary>
    /// Static fields are initialized before any instance is created, so the ForcePlates initializer
    /// above reads these values even though it appears earlier in the file.
    /// </summary>
    private static readonly Guid BackPlateLayoutId =
        Guid.Parse("a1b3c5d7-2e4f-4a6b-8c0d-1e3f5a7b9c0d");

    private static readonly Guid FrontLeftPlateLayoutId =
        Guid.Parse("b2c4d6e8-3f5a-4b7c-9d1e-2f4a6b8c0d1e");

    private static readonly Guid FrontRightPlateLayoutId =
        Guid.Parse("c3d5e7f9-4a6b-4c8d-ae2f-3a5b7c9d1e2f");
}
