using System;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion10_BodiTrak16x27 : SensorPlateVersion
{
    /// <summary>
    /// Its 2013 build date is earlier than plate 9's, so plate ids do not follow build order.
    /// </summary>
    public SensorPlateVersion10_BodiTrak16x27() : base(
        id: 10,
        name: "BodiTrak (16x27) (Side Buttons)",
        manufactured: new DateTime(2013, 1, 1),
        sensorAreaDimensions: Length2d.FromCentimeters(75.6, 44.8),
        overallDimensions: null,
        pressurePadVersion: new PressurePad.Versions.PressurePadVersion09_BodiTrak_16By27(),
        hasPlatformMotionSensor: true,
        hasSoftware: false
    )
    {
    }
}
