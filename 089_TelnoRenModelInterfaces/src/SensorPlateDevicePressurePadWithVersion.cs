/*
 * Pressure pad that also carries a sensor plate version, which MatchWithDevice copies into its
 * result. Equality is inherited from the base class and ignores that version.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Interfaces;

public sealed class SensorPlateDevicePressurePadWithVersion : SensorPlateDevicePressurePad
{
    public SensorPlateDevicePressurePadWithVersion(PressurePadIdentifier id, ISensorPlateVersion sensorPlateVersion) :
        base(id) => SensorPlateVersion = sensorPlateVersion;

    public ISensorPlateVersion SensorPlateVersion { get; }

    public override string ToString() =>
        $"{nameof(SensorPlateDevicePressurePad)}: {SensorPlateVersion} {Identifier}";
}
