using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;
using UnitsNet.Units;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion09_BodiTrak16x25 : SensorPlateVersion
{
    /// <summary>
    /// Plate id 9 pairs with pad version 08, so plate and pad numbers differ and cannot be matched
    /// by number.
    /// </summary>
    public SensorPlateVersion09_BodiTrak16x25() : base(
        id: 9,
        name: "BodiTrak (16x25) (Centered Buttons)",
        manufactured: new DateTime(2014, 12, 1),
        sensorAreaDimensions: Length2d.FromCentimeters(71.0, 45.5),
        overallDimensions: null,
        pressurePadVersion: new PressurePad.Versions.PressurePadVersion08_BodiTrak_16By25(),
        hasPlatformMotionSensor: true,
        hasSoftware: false
    )
    {
    }
}
