/*
 * Defines sensor plate version 28, a dual balance plate. It uses only a pressure pad, and its
 * force plate is null. Compared with version 25 it has a different pad version, a larger size and
 * a single pad layout GUID. PressurePad narrows the stored pad by a cast.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion28_BalancePlateDual5060 : SensorPlateVersion, IDualCombinedPressureSensorPlateVersion
    {
        /// <summary>
        /// Width is 50 cm + (1 cm + 26 mm) = 53.6 cm. Depth is 60 cm.
        /// </summary>
        public SensorPlateVersion28_BalancePlateDual5060() : base(28, "Dual Balance Plate",
            new DateTime(2021, 10, 21), new Length2d(50.Centimeters() + (1.Centimeters() + 26.Millimeters()), 60.Centimeters()), null, new PressurePadVersion15_SensorEdge_BalancePlateDual5060(), hasLayout: true)
        {
            
        }

        /// <summary>
        /// The cast throws if the stored pad does not implement IDualCombinedPressurePadVersion.
        /// </summary>
        public new IDualCombinedPressurePadVersion PressurePad => (IDualCombinedPressurePadVersion)base.PressurePad;

        public Guid LayoutPressurePadId { get; } = new Guid("1BC3B3B5-19BA-47B9-874A-80C09BEB251D");
    }
}
