/*
 * Defines sensor plate version 36, a single force-plate setup with a 90 × 90 cm size and no
 * pressure pad. The base supplies all other behaviour.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion36_TorbetroForcePlate9090 : SensorPlateVersion
    {
        public SensorPlateVersion36_TorbetroForcePlate9090() : base(36, "Torbetro Force Plate FP9090",
            new DateTime(2026, 3, 5), Length2d.FromCentimeters(90, 90), new ForcePlateVersion10_Torbetro_900By900(), 
            null, hasLayout: true) { }
    }
}
