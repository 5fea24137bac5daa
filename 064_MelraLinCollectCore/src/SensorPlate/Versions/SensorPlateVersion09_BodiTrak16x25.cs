/*
 * Describes sensor plate version 9 purely through constant arguments to the base constructor,
 * pairing it with pressure pad version 08.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;
using UnitsNet.Units;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion09_BodiTrak16x25 : SensorPlateVersion
{
    public SensorPlateVersion09_BodiTrak16x25() : base(
        version: 9,
        name: "BodiTrak (16x25) (Centered Buttons)",
        releaseDate: new DateTime(2014, 12, 1),
        virtualDimensions: Length2d.FromCentimeters(71.0, 45.5),
        forcePlate: null,
        pressurePad: new PressurePad.Versions.PressurePadVersion08_BodiTrak_16By25(),
        isAvailableToUser: true,
        obsolete: false
    )
    {
    }
}
