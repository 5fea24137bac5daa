/*
 * Defines sensor plate version 22, a dual force plate setup with no pressure pad. One force-plate
 * version is shared by the front and back positions. The base constructor gets the version number,
 * display name, release date, 101 × 60 cm overall size, that force plate and the layout flag. The
 * constructor body then copies the force plate's total area into both plate sizes. Fixed GUIDs
 * name the default device layout and each plate slot, so they must stay the same for every run.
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
    public sealed class SensorPlateVersion22_ForcePlateDual5060 : DualForceSensorPlateVersion
    {
        public SensorPlateVersion22_ForcePlateDual5060() : base(22, "Dual Force Plates",
            new DateTime(2020, 9, 16), Length2d.FromCentimeters(101, 60), new ForcePlateVersion06_Torbetro_500By600(), null, hasLayout: true)
        {
            // The base constructor has already run, so ForcePlate is the object passed to base.
            // Both slots get the same area because only one force-plate version is given.
            FrontForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
            BackForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
        }
        public sealed override OrientedSize BackForcePlateSize { get; }
        public sealed override OrientedSize FrontForcePlateSize { get; }
        
        public sealed override string LayoutIdSeed => "Dual Force Plate";

        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Default", new Guid("E3565AE9-EC24-482E-86FF-6AF57D436ABA")),
        };

        public override Guid LayoutBackForcePlateId { get; } = new Guid("0BB1A387-8F52-4E34-BF11-F0593C1BA202");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("6207A67F-37CB-4E80-89DF-CE861ECCBA1A");
        /// <summary>
        /// Both plates sit a fixed 1 cm apart; the 101 cm width given to base is the overall size.
        /// </summary>
        public override Length InternalGap { get; } = Length.FromCentimeters(1);
    }
}
