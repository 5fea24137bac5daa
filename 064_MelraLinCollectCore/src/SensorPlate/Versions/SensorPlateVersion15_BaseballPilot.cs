/*
 * Fixed sensor plate version 15, "Baseball Pilot", pairs force plate version 05 with pressure pad
 * version 10 and passes the flags true and false to the base constructor.
 */
using System;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public class SensorPlateVersion15_BaseballPilot : SensorPlateVersion
    {
        public SensorPlateVersion15_BaseballPilot() : base (15, "Baseball Pilot", new DateTime(2017, 2, 6), new ForcePlateVersion05_Torbetro_600By900(),
            new PressurePadVersion10_SensorEdge_BalancePlate3_986By505(), true, false)
        { }
    }
}
