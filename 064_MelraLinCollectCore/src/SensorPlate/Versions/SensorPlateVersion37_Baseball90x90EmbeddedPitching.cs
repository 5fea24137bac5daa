/*
 * Defines sensor plate version 37, a three-plate force layout for embedded pitching. It lists a
 * back plate and two front plates, each with its own layout GUID, name and size. The base gets one
 * force-plate version and a 90 × 150 cm virtual size. The descriptors are fixed when the object is
 * built. The device-layout set has one entry, named "EmbeddedPitching".
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System;
using System.Collections.Generic;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public sealed class SensorPlateVersion37_Baseball90x90EmbeddedPitching : MultiForceSensorPlateVersion
    {
        /// <summary>
        /// These GUIDs are static because instance field initializers, such as the ForcePlates
        /// array below, cannot read instance members. Static fields are set before any instance is
        /// built.
        /// </summary>
        private static readonly Guid BackPlateLayoutId = new Guid("d4a1e7b3-8c2f-4d5e-a6b9-3f7c1d8e2a4b");
        private static readonly Guid FrontLeftPlateLayoutId = new Guid("e5b2f8c4-9d3a-4e6f-b7ca-4a8d2e9f3b5c");
        private static readonly Guid FrontRightPlateLayoutId = new Guid("f6c3a9d5-ae4b-4f7a-c8db-5b9e3faa4c6d");

        // Layout: back plate (90×60) sits behind both front plates (90×90 each).
        public override IReadOnlyList<ForcePlateDescriptor> ForcePlates { get; } = new[]
        {
            new ForcePlateDescriptor(BackPlateLayoutId,   "Back",       new OrientedSize(Length2d.FromCentimeters(90, 60))),
            new ForcePlateDescriptor(FrontLeftPlateLayoutId,  "FrontLeft",  new OrientedSize(Length2d.FromCentimeters(90, 90))),
            new ForcePlateDescriptor(FrontRightPlateLayoutId, "FrontRight", new OrientedSize(Length2d.FromCentimeters(90, 90))),
        };

        /// <summary>
        /// The layout set holds one entry. Code that looks up a default layout by name will not
        /// find "Default" here.
        /// </summary>
        public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new HashSet<DeviceLayoutWithName>
        {
            new DeviceLayoutWithName("EmbeddedPitching", new Guid("a7d4b1e8-bf5c-4a8d-d9ec-6caf4abb5d7e")),
        };

        /// <summary>
        /// Named arguments make each base parameter explicit. 150 cm = 60 cm back plate + 90 cm
        /// front plate along one axis.
        /// </summary>
        public SensorPlateVersion37_Baseball90x90EmbeddedPitching() : base(
            version: 37,
            name: "Baseball - Pitching - Embedded 90x90",
            releaseDate: new DateTime(2026, 3, 5),
            virtualDimensions: Length2d.FromCentimeters(90, 150),
            forcePlate: new ForcePlateVersion10_Torbetro_900By900(),
            pressurePad: null,
            hasLayout: true)
        {
        }
    }
}
