/*
 * Defines sensor plate version 26, a dual motion plate. It pairs one force-plate version, used for
 * both the front and back slots, with a dual combined pressure pad, and its overall size is 100 ×
 * 52 cm. The base constructor stores both devices. The constructor body then gives the force
 * plate's total area to both slots. A typed PressurePad view is laid over the stored pad. Fixed
 * GUIDs name the default layout, the two force-plate slots and the pad, which has one ID here. The
 * plates sit 1 cm apart.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using System.Collections.Generic;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion26_MotionPlateDual5250 : DualForceSensorPlateVersion, IDualMotionPlatePlateVersion
    {
        public SensorPlateVersion26_MotionPlateDual5250() : base(26, "Dual Motion Plates",
            new DateTime(2021, 6, 10), Length2d.FromCentimeters(100, 52), new Collect.Core.ForcePlate.Versions.ForcePlateVersion07_Torbetro_520By500(), new PressurePadVersion14_SensorEdge_BalancePlateDual4951(), hasLayout: true)
        {
            // ForcePlate is the object passed to base, so both slots get the same size.
            FrontForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
            BackForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
        }
        public sealed override OrientedSize BackForcePlateSize { get; }
        public sealed override OrientedSize FrontForcePlateSize { get; }
        
        /// <summary>
        /// A typed view of the base pad. The cast throws if the stored pad does not implement
        /// IDualCombinedPressurePadVersion.
        /// </summary>
        public new IDualCombinedPressurePadVersion PressurePad => (IDualCombinedPressurePadVersion)base.PressurePad;

        public sealed override string LayoutIdSeed => "Dual Motion Plate";

        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Default", new Guid("15E0B15F-59E7-410B-8775-62F6ED7C17EA")),
        };

        public override Guid LayoutBackForcePlateId { get; } = new Guid("AF3DDFF0-0BA9-44CD-84D6-40265032235A");

        /// <summary>
        /// Only one pad GUID is declared here, unlike the back and front pad IDs in version 25.
        /// </summary>
        public Guid LayoutPressurePadId { get; } = new Guid("C6D92920-8477-4211-9C16-083B8158973F");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("7AF24CFD-4C42-428D-A618-9B425A4059E5");
        public override Length InternalGap { get; } = Length.FromCentimeters(1);
    }
}
