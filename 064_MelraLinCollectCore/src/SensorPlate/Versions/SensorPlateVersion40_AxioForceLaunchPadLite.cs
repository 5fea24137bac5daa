/*
 * Describes sensor plate version 40: one 35.052 by 40.132 cm force plate, no pressure pad, shown
 * to users, with independent device clocks. When the extensions hash layout ids, its LayoutIdSeed
 * is used in place of Name.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion40_AxioForceLaunchPadLite()
    : SensorPlateVersion(
        version: 40,
        name: "Force Plate Lite",
        releaseDate: new DateTime(2025, 1, 12),
        virtualDimensions: MotionCatalyst.DomainModel.Types.Length2d.FromCentimeters(35.052, 40.132),
        forcePlate: new ForcePlateVersion12_AxioForce_LaunchPadLite(),
        pressurePad: null,
        isAvailableToUser: true
    )
{
    public override bool HasIndependentDeviceClocks => true;
    public override string LayoutIdSeed => "AxioForce Launch Pad Lite";
}
