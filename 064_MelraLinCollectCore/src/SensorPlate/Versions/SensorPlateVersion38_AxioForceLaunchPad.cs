/*
 * Defines sensor plate version 38, a single force plate of 34.925 × 60.325 cm with no pressure
 * pad. It overrides the layout seed and reports that its devices keep independent clocks.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion38_AxioForceLaunchPad : SensorPlateVersion
    {
        public SensorPlateVersion38_AxioForceLaunchPad() : base(38, "Force Plate",
            new DateTime(2024, 12, 5), Length2d.FromCentimeters(34.925, 60.325), new ForcePlateVersion10_AxioForce_LaunchPad(), 
            null, hasLayout: true) { }

        public override string LayoutIdSeed => "AxioForce Launch Pad";

        /// <summary>
        /// Always true here, so the devices' timestamps are not treated as sharing one clock.
        /// </summary>
        public override bool HasIndependentDeviceClocks => true;
    }
}
