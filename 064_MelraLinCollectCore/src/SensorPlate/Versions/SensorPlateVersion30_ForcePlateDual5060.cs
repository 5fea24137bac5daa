/*
 * Defines sensor plate version 30, a dual force plate with no pressure pad. It has a 100 × 60 cm
 * overall size and a different force-plate version from version 22, though it shares the same seed
 * string. The constructor copies that force plate's total area into both slots after the base
 * stores it. Fixed GUIDs name the default layout and each plate slot. The plates sit a fixed 1 cm
 * apart.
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
    public sealed class SensorPlateVersion30_ForcePlateDual5060 : DualForceSensorPlateVersion
    {
        public SensorPlateVersion30_ForcePlateDual5060() : base(30, "Dual Force Plates",
            new DateTime(2022, 3, 3), Length2d.FromCentimeters(100, 60), new ForcePlateVersion08_Torbetro_495By600(), null, hasLayout: true)
        {
            // Both slots share the area of the single force plate given to base.
            FrontForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
            BackForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
        }
        public sealed override OrientedSize BackForcePlateSize { get; }
        public sealed override OrientedSize FrontForcePlateSize { get; }
        
        public sealed override string LayoutIdSeed => "Dual Force Plate";

        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Default", new Guid("0AE77EE3-3697-4F48-AD84-FE83040FC5F7")),
        };

        /// <summary>
        /// These IDs differ from version 22's, so layouts stay tied to their own version.
        /// </summary>
        public override Guid LayoutBackForcePlateId { get; } = new Guid("5D3B9A60-4438-4879-A6E2-AB28F55B08DE");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("842D46F0-95CA-4058-B9C6-530B8D442F4C");
        public override Length InternalGap { get; } = Length.FromCentimeters(1);
    }
}
