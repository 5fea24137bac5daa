/*
 * Defines sensor plate version 39, two force plates placed side by side with no pressure pad. The
 * user can move them apart up to 22 cm. Each slot gets a fixed 34.925 × 60.325 cm size set in the
 * constructor, not read from the force plate. The devices keep independent clocks. Two device
 * layouts are offered, "Standard" and "Rotated", each with its own GUID. The base gap is 0 cm.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.DomainModel.Core;
using UnitsNet;
using MelraLin.MotionCatalyst.DomainModel.Seed.Attributes;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using System.Collections.Generic;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion39_AxioForceLaunchPadDual : DualForceSensorPlateVersion, IDualSensorWithCustomGap
    {
        /// <summary>
        /// Width is 69.85 cm = 2 × 34.925 cm, which fits the zero InternalGap below.
        /// </summary>
        public SensorPlateVersion39_AxioForceLaunchPadDual() : base(39, "Dual Force Plates",
            new DateTime(2024, 12, 5), Length2d.FromCentimeters(69.85, 60.325), new ForcePlateVersion11_AxioForce_LaunchPad_Dual(), 
            null, hasLayout: true)
        {
            // Sets the size directly, matching the single plate size in version 38.
            var plateSize = Length2d.FromCentimeters(34.925, 60.325);
            FrontForcePlateSize = new OrientedSize(plateSize);
            BackForcePlateSize = new OrientedSize(plateSize);
        }

        /// <summary>
        /// These overrides are not sealed, unlike those in the other dual force versions.
        /// </summary>
        public override OrientedSize BackForcePlateSize { get; }

        public override OrientedSize FrontForcePlateSize { get; }

        public override string LayoutIdSeed => "Dual AxioForce Launch Pad";

        /// <summary>
        /// True, as in version 38. Each plate runs on its own clock.
        /// </summary>
        public override bool HasIndependentDeviceClocks => true;

        /// <summary>
        /// Two layouts mean callers choose between "Standard" and "Rotated". There is no "Default"
        /// entry.
        /// </summary>
        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Standard", new Guid("B18CBEB1-FD92-40C8-B0F4-C10150B83BC8")),
            new DeviceLayoutWithName("Rotated", new Guid("8E792BBC-9825-4425-88D5-B1ACBBB1C467")),
        };

        public override Guid LayoutBackForcePlateId { get; } = new Guid("D68D5800-AC34-4338-BC76-C602E4CDA92D");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("4CA406ED-D1CC-4518-BAEF-BC6B57A0D79B");
        /// <summary>
        /// Zero means the plates touch when no custom gap is set.
        /// </summary>
        public override Length InternalGap { get; } = Length.FromCentimeters(0);

        /// <summary>
        /// A fixed 22 cm limit, marked for validation as a variable-clearance sensor.
        /// </summary>
        [SystemPropertyValidation(ESystemProperty.SensorWithVariableClearanceForLayout)]
        public Length MaximumGap { get; } = Length.FromCentimeters(22);
    }
}
