/*
 * Defines sensor plate version 35, a single pressure-pad setup with a 71 × 45.5 cm size and no
 * force plate. It uses a pad version different from version 32's, though the display name is the
 * same.
 */
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion35_BodiTrak_BT2_1625_500 : SensorPlateVersion
    {
        public SensorPlateVersion35_BodiTrak_BT2_1625_500() : base(35, "BodiTrak2 Vector (BT2-1625-500)",
            new DateTime(2024, 6, 5), Length2d.FromCentimeters(71, 45.5), null, new PressurePadVersion18_BodiTrak_BT2_1625_500_710_455(), hasLayout: true)
        {
            
        }
    }
}
