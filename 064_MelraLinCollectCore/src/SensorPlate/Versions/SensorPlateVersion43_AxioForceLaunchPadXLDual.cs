/*
 * Describes sensor plate version 43: two identical 60.325 by 65.405 cm force plates in a 120.65 by
 * 65.405 cm virtual area, with no pressure pad. The constructor sets both plate sizes, and the
 * type supplies fixed GUIDs for the Standard and Rotated layouts and for each plate position. It
 * also sets a zero internal gap and the 22 cm maximum used when classifying a gap as Narrow, Wide
 * or Custom.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion43_AxioForceLaunchPadXLDual : DualForceSensorPlateVersion,
    IDualSensorWithCustomGap
{
    public SensorPlateVersion43_AxioForceLaunchPadXLDual()
        : base(
            version: 43,
            name: "Dual Force Plates XL",
            releaseDate: new DateTime(2025, 1, 12),
            virtualDimensions: MotionCatalyst.DomainModel.Types.Length2d.FromCentimeters(120.65, 65.405),
            forcePlate: new ForcePlateVersion15_AxioForce_LaunchPadXL_Dual(),
            pressurePad: null,
            isAvailableToUser: true)
    {
        // 2 × 60.325 = 120.65 cm, the virtual width, so the two plates meet edge to edge with no
        // internal gap.
        var forcePlateSize = MotionCatalyst.DomainModel.Types.Length2d.FromCentimeters(60.325, 65.405);
        FrontForcePlateSize = new OrientedSize(forcePlateSize);
        BackForcePlateSize = new OrientedSize(forcePlateSize);
    }

    /// <summary>
    /// These fixed GUIDs are returned as the layout list only when this version is an
    /// ISensorPlateWithLayout; otherwise a hashed Default id is built.
    /// </summary>
    public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new()
    {
        new DeviceLayoutWithName("Standard", Guid.Parse("B92CF8AF-B995-47C1-8905-8C52E35B1756"))
        , new DeviceLayoutWithName("Rotated", Guid.Parse("BFCC3B27-6E5B-45FC-989C-1CA6AC216496"))
    };


    public override Guid LayoutBackForcePlateId { get; } = Guid.Parse("2B8035A8-F009-440C-ADFF-97A716112419");
    public override Guid LayoutFrontForcePlateId { get; } = Guid.Parse("07DE747F-21D4-47D4-89CE-AF69438A5ECF");

    public override OrientedSize BackForcePlateSize { get; }
    public override OrientedSize FrontForcePlateSize { get; }

    public override Length InternalGap { get; } = Length.FromCentimeters(0);
    /// <summary>
    /// A gap whose numeric Value is 22 classifies as Wide, 0 or null as Narrow, and anything else
    /// as Custom.
    /// </summary>
    public Length MaximumGap { get; } = Length.FromCentimeters(22);
    public override bool HasIndependentDeviceClocks => true;
    public override string LayoutIdSeed => "Dual AxioForce Launch Pad XL";
}
