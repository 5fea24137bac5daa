/*
 * Defines sensor plate version 33, a pair of pressure plates that the user can set apart by a
 * variable gap. It has no force plate. The stored pad is narrowed to IDualPressurePadMat.
 * MaximumGap reads straight through that view, so the limit always follows the pad version. The
 * property is marked for validation as a sensor with variable clearance.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Seed.Attributes;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion33_PressurePlateDual : SensorPlateVersion, IDualCombinedPressureSensorPlateVersion, IDualSensorWithCustomGap
    {
        /// <summary>
        /// Width is 32.5 cm × 2 = 65 cm, with no gap added. Depth is 52 cm.
        /// </summary>
        public SensorPlateVersion33_PressurePlateDual() : base(33, "Dual Pressure Plates",
            new DateTime(2023, 10, 1), new Length2d(32.5.Centimeters() * 2, 52.Centimeters()), null, new PressurePadVersion17_SensorEdge_DualPressurePlate(), hasLayout: true)
        {
            
        }
        /// <summary>
        /// The cast throws InvalidCastException if the stored pad does not implement
        /// IDualPressurePadMat.
        /// </summary>
        public new IDualPressurePadMat PressurePad => (IDualPressurePadMat)base.PressurePad;

        public Guid LayoutPressurePadId { get; } = new Guid("4d36e978-e325-11ce-bfc1-08002be10318");

        /// <summary>
        /// Computed on each read from the pad, so it depends on PressurePad's cast succeeding.
        /// </summary>
        [SystemPropertyValidation(ESystemProperty.SensorWithVariableClearanceForLayout)]
        public Length MaximumGap => PressurePad.MaximumGap;

        /// <summary>
        /// Not sealed, unlike the seed overrides in the dual force versions.
        /// </summary>
        public override string LayoutIdSeed => "Dual Pressure Plate";
    }
}
