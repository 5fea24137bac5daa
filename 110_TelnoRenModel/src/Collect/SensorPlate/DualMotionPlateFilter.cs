/*
 * Recognizes a setup of two same-size Torbetro force plates plus one pressure pad, and replaces
 * the whole device list with a single multi-plate device. The base class does all the matching in
 * Process. Each sealed subclass only supplies two things: the sensor plate version, which fixes
 * the expected force plate area, and the balance plate version the pad must be detected as. When
 * any check fails, the input collection is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;

using BalancePlateVersionEnum = MelraLin.Collect.Core.PressurePad.BalancePlateVersionEnum;

public sealed class DualMotionPlate5060Filter : DualMotionPlateFilter
{
    public DualMotionPlate5060Filter() : base(
        new SensorPlateVersion29_MotionPlateDual5060(),
        BalancePlateVersionEnum.IF2303_PressurePlatePair)
    {
    }
}

/// <summary>
/// Uses the same pad version as DualMotionPlate5060Filter; only the sensor plate version differs.
/// </summary>
public sealed class DualMotionPlate5060_Rev2_Filter : DualMotionPlateFilter
{
    public DualMotionPlate5060_Rev2_Filter() : base(
        new SensorPlateVersion31_MotionPlateDual5060(),
        BalancePlateVersionEnum.IF2303_PressurePlatePair)
    {
    }
}

public sealed class DualMotionPlate5060_With4951Pads_Filter : DualMotionPlateFilter
{
    public DualMotionPlate5060_With4951Pads_Filter() : base(
        new SensorPlateVersion27_MotionPlateDual5060_With4951Pads(),
        BalancePlateVersionEnum.IF2302_PressurePlatePair)
    {
    }
}

public sealed class DualMotionPlate5250Filter : DualMotionPlateFilter
{
    public DualMotionPlate5250Filter() : base(
        new SensorPlateVersion26_MotionPlateDual5250(),
        BalancePlateVersionEnum.IF2302_PressurePlatePair)
    {
    }
}

/// <summary>
/// Shared matcher for two Torbetro force plates of one size plus a single pressure pad of one
/// balance-plate version; subclasses fix the sensor plate version and pad version.
/// </summary>
public class DualMotionPlateFilter : SensorPlateFilter
{
    private readonly BalancePlateVersionEnum _balancePlateVersionEnum;
    private readonly IDualMotionPlatePlateVersion _sensorPlateVersion;

    /// <summary>
    /// A null version throws here because Process reads its ForcePlate for every candidate plate.
    /// </summary>
    protected DualMotionPlateFilter(IDualMotionPlatePlateVersion sensorPlateVersion, BalancePlateVersionEnum balancePlateVersionEnum)
    {
        _sensorPlateVersion = sensorPlateVersion ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
        _balancePlateVersionEnum = balancePlateVersionEnum;
    }

    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        var forcePlates = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
        var pressurePads = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

        // Exactly two force plates and exactly one pad that survives
        // RemoveNonDetectablePressurePlates are required; for example, three plates or no pad
        // returns the input as is.
        if (forcePlates.Count != 2 || pressurePads.Count != 1)
        {
            return sensorPlateDevices;
        }

        // A plate is kept only if it is Torbetro, its identifier parses, and its area equals the
        // version's force plate area.
        var matchingForcePlates = forcePlates
            .Where(v => v.Identifier.Type == ForcePlateDeviceType.Torbetro)
            .ToList()
            .Where(v =>
                {
                    // A plate whose identifier does not parse is dropped instead of causing an
                    // exception.
                    if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(v.Identifier, out _, out _, out var area))
                    {
                        return false;
                    }

                    return _sensorPlateVersion.ForcePlate.TotalArea.Equals(area);
                }
            )
            .ToList();

        // A pad matches only when the detected balance plate version equals the one passed by the
        // subclass.
        var matchingPressurePad = pressurePads
            .Where(v => BalancePlateVersionDetector.DetectBalancePlateVersion(v.Identifier, null) == _balancePlateVersionEnum)
            .ToList();

        // The counts were fixed at two plates and one pad above, so these checks mean both plates
        // and the single pad must all match.
        if (matchingForcePlates.Count < 2
            || matchingPressurePad.Count == 0 )
        {
            return sensorPlateDevices;
        }

        // Order deterministically.
        var orderedPlates = matchingForcePlates
            .Take(2)
            .OrderBy(fp => fp.Identifier.ToStringId())
            .Select(fp => new SensorPlateDeviceForcePlate(
                fp.Identifier, 
                _sensorPlateVersion.ForcePlate))
            .ToList();

        // The pad is passed through. The plates are rebuilt with the version's ForcePlate and
        // sorted by string id, so the output order does not depend on detection order.
        return new[]
        {
            new SensorPlateDeviceMultiPlate(
                _sensorPlateVersion,
                matchingPressurePad.Take(1).ToList(),
                orderedPlates)
        };
    }
}
