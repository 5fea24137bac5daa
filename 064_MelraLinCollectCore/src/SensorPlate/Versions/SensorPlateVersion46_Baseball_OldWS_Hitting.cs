/*
 * Describes sensor plate version 46: a dual version whose plates differ in size, a 90 by 90 cm
 * front and a 90 by 60 cm back, separated by a 3 mm gap, with no pressure pad. The 150 cm virtual
 * depth is 90 + 60. Unlike the other dual versions it sets its plate sizes with property
 * initializers, so it needs no constructor body.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion46_Baseball_OldWS_Hitting
    : DualForceSensorPlateVersion
{
    public SensorPlateVersion46_Baseball_OldWS_Hitting()
        : base(
            version: 46,
            name: "Baseball - Batting - Torbetro 90x60",
            releaseDate: new DateTime(2026, 4, 23),
            virtualDimensions: Length2d.FromCentimeters(90, 150),
            forcePlate: new ForcePlateVersion05_Torbetro_600By900(),
            pressurePad: null,
            isAvailableToUser: true)
    {
    }

    public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new()
    {
        new DeviceLayoutWithName("Batting", Guid.Parse("4c5389ee-0b75-485c-8e67-c69c41cc3567"))
    };

    /// <summary>
    /// The front plate is the larger one; the back is 60 cm deep, which gives 90 + 60 = 150 cm of
    /// virtual depth.
    /// </summary>
    public override OrientedSize FrontForcePlateSize { get; } = new(Length2d.FromCentimeters(90, 90));

    public override OrientedSize BackForcePlateSize { get; } = new(Length2d.FromCentimeters(90, 60));

    public override Guid LayoutFrontForcePlateId { get; } = Guid.Parse("66fddbb4-26fe-4851-a46c-a6f14fff73f6");
    public override Guid LayoutBackForcePlateId { get; } = Guid.Parse("e2a3c228-94b6-4755-9cde-7ac80879bc1d");

    /// <summary>
    /// This gap is given in millimetres, while the other dual versions use centimetres; the
    /// UnitsNet Length keeps the unit with the value.
    /// </summary>
    public override Length InternalGap { get; } = Length.FromMillimeters(3);
}
