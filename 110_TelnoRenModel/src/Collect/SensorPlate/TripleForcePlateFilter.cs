/*
 * Recognizes a pitching setup of exactly three Torbetro force plates, with no pressure pads left
 * after RemoveNonDetectablePressurePlates. The setup needs one 600 by 900 back plate and two 900
 * by 900 front plates, and it becomes a single multi-plate device built on
 * SensorPlateVersion37_Baseball90x90EmbeddedPitching. Process checks brand, parsing and the size
 * mix in that order, and any failed check returns the input collection unchanged. On success the
 * back plate comes first, followed by the front plates in ordinal serial order.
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
/// Joins one 600 by 900 and two 900 by 900 Torbetro plates into one pitching layout device.
/// </summary>
public sealed class TripleForcePlateFilter
    : SensorPlateFilter
{
    #region Apex.HardwareConstants

    /// <summary>
    /// Both dimension values are read once per type from fresh version instances and classify each
    /// plate as back or front.
    /// </summary>
    private static readonly Length2d BackPlateDimensions
        = new ForcePlateVersion05_Torbetro_600By900().TotalArea;
    
    private static readonly Length2d FrontPlateDimensions
        = new ForcePlateVersion10_Torbetro_900By900().TotalArea;
    
    /// <summary>
    /// Supplies both the multi-plate version and the force plate setting given to each plate in the
    /// result.
    /// </summary>
    private readonly SensorPlateVersion37_Baseball90x90EmbeddedPitching _sensorPlateVersion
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

        var pressurePlates = sensorPlateDevices
            .OfType<SensorPlateDevicePressurePad>()
            .RemoveNonDetectablePressurePlates()
            .ToList();
        
        // Any other plate count, or any detectable pressure pad, leaves the setup to other
        // filters.
        if (forcePlates.Count != 3 || pressurePlates.Count != 0)
        {
            return sensorPlateDevices;
        }

        {
            var isTorbetroSet = forcePlates
                .Where(v => v.Identifier.Type == ForcePlateDeviceType.Torbetro)
                .ToList();
            
            if (isTorbetroSet.Count != 3)
            {
                return sensorPlateDevices;
            }
            
            // Counts are checked after the loop, so plates are classified by size rather than by
            // position in the input.
            var backPlateCount = 0;
            var frontPlateCount = 0;
            
            foreach (var plate in isTorbetroSet)
            {
                if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(plate.Identifier, out _, out _, out var dimensions))
                {
                    return sensorPlateDevices;
                }

                // A plate that matches neither size raises neither count, so it fails the check
                // below.
                if (dimensions.Equals(BackPlateDimensions))
                {
                    backPlateCount++;
                } 
                else if (dimensions.Equals(FrontPlateDimensions))
                {
                    frontPlateCount++;
                }
            }

            // For example, sizes 600x900, 600x900, 900x900 give counts 2 and 1 and are rejected.
            if (backPlateCount != 1 || frontPlateCount != 2)
            {
                return sensorPlateDevices;
            }

            // The first key puts the back plate (key 0) ahead of the two front plates (key 1).
            // Ordinal serial order then settles the order of the two front plates.
            var torbetroForcePlates = isTorbetroSet
                .OrderBy(plate =>
                {
                    // The parse result is ignored here because every plate already parsed
                    // successfully in the loop above.
                    ForcePlateIdentifierTorbetro.TryParseFromIdentifier(plate.Identifier, out _, out _, out var dimensions);
                    return !dimensions.Equals(BackPlateDimensions) ? 1 : 0;
                })
                .ThenBy(plate =>
                {
                    ForcePlateIdentifierTorbetro.TryParseFromIdentifier(plate.Identifier, out var serial, out _, out _);
                    return serial;
                }, StringComparer.Ordinal)
                .Select(fp => new SensorPlateDeviceForcePlate(fp.Identifier, _sensorPlateVersion.ForcePlate))
                .ToList();

            // On success only this one device is returned, so input devices of any other kind are
            // dropped.
            return
            [
                new SensorPlateDeviceMultiPlate(_sensorPlateVersion, pressurePads: [], forcePlates: torbetroForcePlates),
            ];
        }
    }
}
