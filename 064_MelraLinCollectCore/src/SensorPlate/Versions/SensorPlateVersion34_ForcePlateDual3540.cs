/*
 * Defines sensor plate version 34, a dual force plate with no pressure pad. Its overall size is 71
 * × 40 cm, and the user can widen the gap between the plates up to a fixed limit. The constructor
 * gives the force plate's total area to both slots. It then adds the helper's high-load activities
 * to UnsupportedActivities, so this version is marked as not supporting them. Fixed GUIDs name the
 * default layout and each plate slot. The internal gap is 1 cm.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Seed.Attributes;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using System.Collections.Generic;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion34_ForcePlateDual3540 : DualForceSensorPlateVersion, IDualSensorWithCustomGap
    {
        public SensorPlateVersion34_ForcePlateDual3540() : base(34, "Dual Force Plates",
            new DateTime(2024, 3, 25), Length2d.FromCentimeters(71, 40), new ForcePlateVersion09_Torbetro_350by400(), null, hasLayout: true)
        {
            // ForcePlate was set by the base constructor call, so both slots share its area.
            FrontForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
            BackForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
            // AddAll adds the whole high-load set to the unsupported activities for this version.
            UnsupportedActivities.AddAll(UnsupportedActivityHelper.HighLoadActivities);
        }
        public sealed override OrientedSize BackForcePlateSize { get; }
        public sealed override OrientedSize FrontForcePlateSize { get; }

        /// <summary>
        /// The upper limit is 22.9 cm. The attribute marks it for validation as a
        /// variable-clearance sensor.
        /// </summary>
        [SystemPropertyValidation(ESystemProperty.SensorWithVariableClearanceForLayout)]
        public Length MaximumGap { get; } = 22.9.Centimeters();

        public sealed override string LayoutIdSeed => "Dual Force Plate";

        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Default", new Guid("C3C07A0F-71B5-47BF-A59C-C3A0D16AF6B4")),
        };

        public override Guid LayoutBackForcePlateId { get; } = new Guid("6B38DE50-7AB4-4121-BFD9-2254C7BAE8AB");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("86DA8C6B-9339-4A34-B508-9DED618F2615");
        /// <summary>
        /// The 1 cm gap is fixed, while MaximumGap caps how far the user may set the plates apart.
        /// </summary>
        public override Length InternalGap { get; } = Length.FromCentimeters(1);
    }
}
