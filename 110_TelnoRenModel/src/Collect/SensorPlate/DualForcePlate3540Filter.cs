/*
 * Recognises a setup of exactly two Torbetro force plates, with no pressure pad left after
 * RemoveNonDetectablePressurePlates. Both plates' parsed dimensions must equal the TotalArea of
 * SensorPlateVersion34_ForcePlateDual3540's force plate. Such a setup is replaced by one
 * SensorPlateDeviceMultiPlate of that version. Process checks count, then type, then size, and
 * returns the input collection itself at the first failed check.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;

public sealed class DualForcePlate3540Filter : SensorPlateFilter
{
    /// <summary>
    /// One instance serves every Process call; its ForcePlate supplies the TotalArea to match and
    /// the definition each merged plate is rebuilt with.
    /// </summary>
    private readonly SensorPlateVersion34_ForcePlateDual3540 _sensorPlateVersion = new();

    public override IReadOnlyCollection<ISensorPlateDevice> Process
        (IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices
        )
    {
        List<SensorPlateDeviceForcePlate> forcePlates
            = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();

        List<SensorPlateDevicePressurePad> pressurePads
            = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

        // For example, three force plates, or two plates plus one remaining pad, return the input
        // as it is.
        if (forcePlates.Count != 2 || pressurePads.Count != 0)
        {
            return sensorPlateDevices;
        }

        List<SensorPlateDeviceForcePlate> torbetroPlates
            = forcePlates.Where(v => v.Identifier.Type == ForcePlateDeviceType.Torbetro).ToList();

        // Both plates must be Torbetro; with exactly two force plates, one of another type already
        // rules out the merge.
        if (torbetroPlates.Count < 2)
        {
            return sensorPlateDevices;
        }

        List<SensorPlateDeviceForcePlate> validPlates = torbetroPlates
            .Where(v =>
                   {
                       if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(
                               v.Identifier,
                               out _, out _, out Length2d dimensions
                           ))
                       {
                           return false;
                       }

                       // An identifier that fails to parse is dropped, so two Torbetro plates of an
                       // unreadable or different size fall through to the unchanged return.
                       return _sensorPlateVersion.ForcePlate.TotalArea.Equals(dimensions);
                   }
            ).ToList();

        if (validPlates.Count == 2)
        {
            // Sorting by ToStringId makes the plate order independent of input order: ids B then A
            // come out as A, B. Each plate keeps its identifier but takes the version's force
            // plate definition.
            List<SensorPlateDeviceForcePlate> plates = validPlates
                .OrderBy(fp => fp.Identifier.ToStringId())
                .Select(fp => new SensorPlateDeviceForcePlate(fp.Identifier, _sensorPlateVersion.ForcePlate))
                .ToList();

            // Only the multi-plate is returned, so no other input entry survives the merge; the
            // second argument is an empty collection.
            return
            [
                new SensorPlateDeviceMultiPlate(
                    _sensorPlateVersion,
                    [],
                    plates
                )
            ];
        }

        return sensorPlateDevices;
    }
}
