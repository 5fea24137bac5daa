/*
 * Defines sensor plate version 27, a dual motion plate that combines one force-plate version with
 * the same dual combined pressure pad as version 25. Its overall size is 100 × 60 cm. It is the
 * only motion plate version here that passes hasLayout: false. It still declares a layout seed, a
 * default layout GUID and slot GUIDs like the others. The constructor copies the force plate's
 * total area into both slots after the base has stored the devices. PressurePad narrows the stored
 * pad by a cast.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using System.Collections.Generic;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion27_MotionPlateDual5060_With4951Pads : DualForceSensorPlateVersion, IDualMotionPlatePlateVersion
    {
        /// <summary>
        /// hasLayout is false here, while every other version in this set passes true.
        /// </summary>
        public SensorPlateVersion27_MotionPlateDual5060_With4951Pads() : base(27, "Dual Motion Plates (50x60 FP w/49x51 BP)",
            new DateTime(2021, 6, 10), Length2d.FromCentimeters(100, 60), new ForcePlateVersion06_Torbetro_500By600(), new PressurePadVersion14_SensorEdge_BalancePlateDual4951(), hasLayout: false)
        {
            // The same area goes to both slots because one force-plate object serves both.
            FrontForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
            BackForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
        }
        public sealed override OrientedSize BackForcePlateSize { get; }
        public sealed override OrientedSize FrontForcePlateSize { get; }
        
        /// <summary>
        /// Throws InvalidCastException if the stored pad does not implement the dual combined pad
        /// interface.
        /// </summary>
        public new IDualCombinedPressurePadVersion PressurePad => (IDualCombinedPressurePadVersion)base.PressurePad;

        /// <summary>
        /// The seed differs from "Dual Motion Plate", so this version does not share a seed string
        /// with versions 26, 29 and 31.
        /// </summary>
        public sealed override string LayoutIdSeed => "Dual Motion Plate (50x60 FP w/49x51 BP)";

        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Default", new Guid("54B5A530-5B2E-4FA0-968F-2B2CCEBC9CA4")),
        };

        public override Guid LayoutBackForcePlateId { get; } = new Guid("DEEAD9DE-57C8-4C1A-87A8-DCC881C3E680");

        public Guid LayoutPressurePadId { get; } = new Guid("E1307A3D-471B-4395-BCD6-2F3A3C9D15EF");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("9BCBF984-1D07-4A2A-ADFE-4B1B5AB41750");
        public override Length InternalGap { get; } = Length.FromCentimeters(1);
    }
}
