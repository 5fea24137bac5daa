/*
 * Defines sensor plate version 24, a single pressure-pad setup. The force plate argument is null,
 * the overall size is 94 × 47 cm and layout is turned on. Every other behaviour comes from
 * SensorPlateVersion.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion24_BodiTrak_BT2_1632_500 : SensorPlateVersion
    {
        public SensorPlateVersion24_BodiTrak_BT2_1632_500() : base(24, "BodiTrak2 Vector (BT2-1632-500)",
            new DateTime(2021, 3, 2), Length2d.FromCentimeters(94, 47), null, new PressurePadVersion13_BodiTrak_BT2_1632_500(), hasLayout: true)
        {
            
        }
    }
}
