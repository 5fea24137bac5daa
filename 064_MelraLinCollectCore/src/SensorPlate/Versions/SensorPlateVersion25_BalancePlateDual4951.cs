/*
 * Defines sensor plate version 25, a dual balance plate built only on a pressure pad (the force
 * plate is null). Its PressurePad property narrows the base pad to the dual combined pad
 * interface. Two fixed GUIDs name the back and front pad positions in a layout.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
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
    public sealed class SensorPlateVersion25_BalancePlateDual4951 : SensorPlateVersion, IDualCombinedPressureSensorPlateVersion
    {
        /// <summary>
        /// Width is 49 cm + (1 cm + 26 mm) = 49 + 3.6 = 52.6 cm. Depth is 51.5 cm.
        /// </summary>
        public SensorPlateVersion25_BalancePlateDual4951() : base(25, "Dual Balance Plate",
            new DateTime(2021, 6, 10), new Length2d(49.Centimeters() + (1.Centimeters() + 26.Millimeters()), 51.5.Centimeters()), null, new PressurePadVersion14_SensorEdge_BalancePlateDual4951(), hasLayout: true)
        {
            
        }
        /// <summary>
        /// Hides the base property with a typed view. The explicit cast throws InvalidCastException
        /// if the stored pad does not implement IDualCombinedPressurePadVersion.
        /// </summary>
        public new IDualCombinedPressurePadVersion PressurePad => (IDualCombinedPressurePadVersion)base.PressurePad;


        public Guid LayoutBackPressurePadId { get; } = new Guid("45882893-B0D8-40A3-BE14-2E95AD4D7F75");
        public Guid LayoutPressurePadId { get; } = new Guid("4C0F8EC7-291F-4014-995E-51CB6C196D6C");
    }
}
