/*
 * Recognizes a setup of exactly three Torbetro force plates, with no pressure pads left after
 * RemoveNonDetectablePressurePlates, whose parsed dimensions all equal the 900 by 900 plate's
 * total area. Such a setup becomes a single multi-plate device built on
 * SensorPlateVersion45_Baseball9090Embedded. Process runs its checks in order, and the first check
 * that fails returns the input collection unchanged.
 */
using System.Linq;

using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;

using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;

/// <summary>
/// Joins three equal-size Torbetro plates into one baseball layout device, or passes other setups on.
/// </summary>
public sealed class TripleForcePlate9090Filter
    : SensorPlateFilter
{
    #region Apex.HardwareConstants

    /// <summary>
    /// Read once per type from a fresh version instance; every plate's parsed dimensions must equal
    /// this value.
    /// </summary>
    private static readonly Length2d PlateDimensions
        = new ForcePlateVersion10_Torbetro_900By900().TotalArea;
    
    /// <summary>
    /// Supplies both the multi-plate version and the force plate setting given to each plate in the
    /// result.
    /// </summary>
    private readonly SensorPlateVersion45_Baseball9090Embedded _sensorPlateVersion
        = new();

    #endregion

    #region Configuration
    
    private SensorPlateDeviceForcePlate ToConfiguredForcePlate(SensorPlateDeviceForcePlate fp)
        => new(fp.Identifier, _sensorPlateVersion.ForcePlate);

    #endregion
    
    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        var forcePlates = sensorPlateDevices
            .OfType<SensorPlateDeviceForcePlate>()
            .ToList();

        // Only pressure pads that survive this step count, so undetectable pads do not block the
        // merge.
        var pressurePlates = sensorPlateDevices
            .OfType<SensorPlateDevicePressurePad>()
            .RemoveNonDetectablePressurePlates()
            .ToList();
        
        // For example, two force plates, or three plates plus one detectable pad, leave the input
        // as it was.
        if (forcePlates.Count != 3 || pressurePlates.Count != 0)
        {
            return sensorPlateDevices;
        }

        {
            var isTorbetroSet = forcePlates
                .Where(v => v.Identifier.Type == ForcePlateDeviceType.Torbetro)
                .ToList();
            
            // All three plates must be Torbetro; one plate of another brand leaves the setup
            // unchanged.
            if (isTorbetroSet.Count != 3)
            {
                return sensorPlateDevices;
            }

            foreach (var plate in isTorbetroSet)
            {
                // A Torbetro identifier that cannot be parsed leaves the whole setup unchanged.
                if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(plate.Identifier, out _, out _, out var dimensions))
                {
                    return sensorPlateDevices;
                }

                if (!dimensions.Equals(PlateDimensions))
                {
                    return sensorPlateDevices;
                }
            }

            // Sorting by serial with ordinal comparison fixes the plate order whatever the input
            // order. For example, serials "10" and "9" sort as "10" then "9", because '1' comes
            // before '9'.
            var torbetroForcePlates = isTorbetroSet
                .OrderBy(plate =>
                {
                    ForcePlateIdentifierTorbetro.TryParseFromIdentifier(plate.Identifier, out var serial, out _, out _);
                    return serial;
                }, StringComparer.Ordinal)
                .Select(fp => new SensorPlateDeviceForcePlate(fp.Identifier, _sensorPlateVersion.ForcePlate))
                .ToList();

            // On success the output holds only this one device, so input devices of any other kind
            // are dropped.
            return
            [
                new SensorPlateDeviceMultiPlate(_sensorPlateVersion, pressurePads: [], forcePlates: torbetroForcePlates),
            ];
        }
    }
}
