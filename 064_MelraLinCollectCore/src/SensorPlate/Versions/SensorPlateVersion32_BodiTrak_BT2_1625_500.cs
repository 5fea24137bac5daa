/*
 * Defines sensor plate version 32, a single pressure-pad setup with a 73 × 47 cm size and no force
 * plate. All other behaviour comes from the base.
 */
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion32_BodiTrak_BT2_1625_500 : SensorPlateVersion
    {
        public SensorPlateVersion32_BodiTrak_BT2_1625_500() : base(32, "BodiTrak2 Vector (BT2-1625-500)",
            new DateTime(2022, 3, 31), Length2d.FromCentimeters(73, 47), null, new PressurePadVersion16_BodiTrak_BT2_1625_500(), hasLayout: true)
        {
            
        }
    }
}
