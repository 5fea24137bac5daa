/*
 * Fixed sensor plate definition that pairs force plate version 03 with null in the pressure pad
 * slot and passes false for both trailing base-constructor flags.
 */
using System;
using MelraLin.Collect.Core.ForcePlate.Versions;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public class SensorPlateVersion16_TorbetroForcePlate5098_skijumphack : SensorPlateVersion
    {
        public SensorPlateVersion16_TorbetroForcePlate5098_skijumphack() : base (17, "Torbetro Force Plate FP5098", new DateTime(2017, 11, 28),
            new ForcePlateVersion03_Torbetro_980By500(), null, false, false)
        { }
    }
}
