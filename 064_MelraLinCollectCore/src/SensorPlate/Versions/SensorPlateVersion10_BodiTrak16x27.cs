/*
 * Describes sensor plate version 10 through constant base-constructor arguments, pairing it with
 * pressure pad version 09 and no force plate.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion10_BodiTrak16x27 : SensorPlateVersion
{
    public SensorPlateVersion10_BodiTrak16x27() : base(
        version: 10,
        name: "BodiTrak (16x27) (Side Buttons)",
        releaseDate: new DateTime(2013, 1, 1),
        virtualDimensions: Length2d.FromCentimeters(75.6, 44.8),
        forcePlate: null,
        pressurePad: new PressurePad.Versions.PressurePadVersion09_BodiTrak_16By27(),
        isAvailableToUser: true,
        obsolete: false
    )
    {
    }
}
