/*
 * Describes sensor plate version 47, Unselected: a 0 by 0 cm virtual area, a 400 by 600 force
 * plate and no pressure pad, hidden from users.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion47_Unselected()
    : SensorPlateVersion(
        version: 47,
        name: "Unselected",
        releaseDate: new DateTime(2026, 5, 8),
        virtualDimensions: MotionCatalyst.DomainModel.Types.Length2d.FromCentimeters(0, 0),
        forcePlate: new ForcePlateVersion04_Torbetro_400By600(),
        pressurePad: null,
        isAvailableToUser: false
    );
