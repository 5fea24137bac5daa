/*
 * Defines sensor plate version 29, a dual motion plate. One force-plate version serves both the
 * front and back slots, and it is paired with the same pad version as version 28 at a 100 × 60 cm
 * overall size. The base constructor stores both devices. The constructor body then gives the
 * force plate's area to both slots. PressurePad narrows the stored pad by a cast. Fixed GUIDs name
 * the default layout, the two plate slots and the pad. The plates sit 1 cm apart.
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
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion29_MotionPlateDual5060 : DualForceSensorPlateVersion, IDualMotionPlatePlateVersion
    {
        public SensorPlateVersion29_MotionPlateDual5060() : base(29, "Dual Motion Plates",
            new DateTime(2021, 10, 21), Length2d.FromCentimeters(100, 60), new ForcePlateVersion06_Torbetro_500By600(), new PressurePadVersion15_SensorEdge_BalancePlateDual5060(), hasLayout: true)
        {
            // ForcePlate was set by the base constructor call, so both sizes come from one area.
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

        public sealed override string LayoutIdSeed => "Dual Motion Plate";

        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Default", new Guid("67AAA1A1-339F-4342-9245-8709648E1404")),
        };

        public override Guid LayoutBackForcePlateId { get; } = new Guid("D6BB0B3A-2ADD-4012-99F2-7072DBD0188A");

        /// <summary>
        /// One pad GUID covers the combined pad.
        /// </summary>
        public Guid LayoutPressurePadId { get; } = new Guid("FBF467D1-61E9-4906-9FC0-5CEE18974560");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("A4DB9ACD-BA19-40FB-951E-DBB8BFC2C117");
        public override Length InternalGap { get; } = Length.FromCentimeters(1);
    }
}
