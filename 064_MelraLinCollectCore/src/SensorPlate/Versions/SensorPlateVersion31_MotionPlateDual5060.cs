/*
 * Defines sensor plate version 31, a dual motion plate. It has the same shape as version 29, but
 * with the newer force-plate version used in version 30 and the same 100 × 60 cm size. The base
 * constructor stores the force plate and the pad. The constructor body sets both slot sizes from
 * the force plate's total area. PressurePad narrows the stored pad by a cast. Fixed GUIDs name the
 * default layout, the two plate slots and the pad. The plates sit 1 cm apart.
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
    public sealed class SensorPlateVersion31_MotionPlateDual5060 : DualForceSensorPlateVersion, IDualMotionPlatePlateVersion
    {
        public SensorPlateVersion31_MotionPlateDual5060() : base(31, "Dual Motion Plates",
            new DateTime(2022, 3, 3), Length2d.FromCentimeters(100, 60), new ForcePlateVersion08_Torbetro_495By600(), new PressurePadVersion15_SensorEdge_BalancePlateDual5060(), hasLayout: true)
        {
            // ForcePlate is read after the base constructor has run, and both slots get its area.
            FrontForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
            BackForcePlateSize = new OrientedSize(ForcePlate.TotalArea);
        }
        public sealed override OrientedSize BackForcePlateSize { get; }
        public sealed override OrientedSize FrontForcePlateSize { get; }
        
        /// <summary>
        /// The explicit cast throws if the stored pad does not implement
        /// IDualCombinedPressurePadVersion.
        /// </summary>
        public new IDualCombinedPressurePadVersion PressurePad => (IDualCombinedPressurePadVersion)base.PressurePad;

        public sealed override string LayoutIdSeed => "Dual Motion Plate";

        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("Default", new Guid("9AFE7B0E-ECFD-4E2D-AFBC-4F7076D72647")),
        };

        public override Guid LayoutBackForcePlateId { get; } = new Guid("C2ABB3D3-8B0E-4617-AD9D-3E5DFAD85F89");

        /// <summary>
        /// One pad GUID covers the combined pad.
        /// </summary>
        public Guid LayoutPressurePadId { get; } = new Guid("532AE613-70A3-4438-8906-D418EF190FD6");
        public override Guid LayoutFrontForcePlateId { get; } = new Guid("BC135B42-08CA-47C4-922D-27643CA7B28F");
        public override Length InternalGap { get; } = Length.FromCentimeters(1);
    }
}
