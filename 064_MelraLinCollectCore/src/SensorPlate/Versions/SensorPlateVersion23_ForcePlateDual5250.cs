/*
 * Defines sensor plate version 23, a dual force plate setup with no pressure pad. It has the same
 * shape as version 22, but with a different force-plate version and a 100 × 52 cm overall size.
 * The base constructor stores the force plate first. The constructor body then gives its total
 * area to both the front and back slots. Fixed GUIDs name the one default layout and each plate
 * slot. These GUIDs must not change, or they will no longer match the layouts keyed by them.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using System.Collections.Generic;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion23_ForcePlateDual5250 : DualForceSensorPlateVersion
    {
        public SensorPlateVersion23_ForcePlateDual5250() : base(23, "Dual Force Plates",
            new DateTime(2020, 12, 18), Length2d.FromCentimeters(100, 52), new ForcePlateVersion07_Torbetro_520By500(), null, hasLayout: true)
        {
            // Reads the ForcePlate set during the base constructor call. Front and back always
            // share one area.
            FrontForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
            BackForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
        }
        public sealed override OrientedSize BackForcePlateSize { get; }
        public sealed override OrientedSize FrontForcePlateSize { get; }
        
        public sealed override string LayoutIdSeed => "Dual Force Plate";

        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Default", new Guid("51B16BCE-D3C4-45EC-A27B-69F0C7673278")),
        };

        public override Guid LayoutBackForcePlateId { get; } = new Guid("625B8292-F3EC-468D-8963-E77F0E60A982");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("586880C7-67EB-4136-A2D4-561245694ED8");
        /// <summary>
        /// The gap between the two plates is fixed at 1 cm.
        /// </summary>
        public override Length InternalGap { get; } = Length.FromCentimeters(1);
    }
}
