/*
 * Describes sensor plate version 42: one 60.325 by 65.405 cm force plate, no pressure pad, shown
 * to users, with independent device clocks. When layout ids are hashed, LayoutIdSeed replaces
 * Name.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateVersion42_AxioForceLaunchPadXL()
    : SensorPlateVersion(
        version: 42,
        name: "Force Plate XL",
        releaseDate: new DateTime(2025, 1, 12),
        virtualDimensions: MotionCatalyst.DomainModel.Types.Length2d.FromCentimeters(60.325, 65.405),
        forcePlate: new ForcePlateVersion14_AxioForce_LaunchPadXL(),
        pressurePad: null,
        isAvailableToUser: true
    )
{
    public override bool HasIndependentDeviceClocks => true;
    public override string LayoutIdSeed => "AxioForce Launch Pad XL";
}
