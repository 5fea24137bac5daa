using System;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Interfaces.Hardware;

/// <summary>
/// Outcome of <see cref="ISensorPlateModelService.ApplyDetectedVersionAsync"/>.
/// </summary>
public abstract record ApplyDetectedVersionResult
{
    /// <summary>
    /// The private constructor means only the nested records can derive from this type, which
    /// closes the set of outcomes so a switch over them can cover every case.
    /// </summary>
    private ApplyDetectedVersionResult()
    {
    }

    /// <summary>Version applied; <see cref="UpdatedStationId"/> nulled if target is global.</summary>
    public sealed record Applied(ISensorPlateVersion Version, Guid? UpdatedStationId, bool GlobalVersionUpdated)
        : ApplyDetectedVersionResult;

    /// <summary>No detected version is available.</summary>
    public sealed record NoDetectedVersion : ApplyDetectedVersionResult;

    /// <summary>Target station does not exist in the current model.</summary>
    public sealed record StationNotFound(Guid RequestedStationId) : ApplyDetectedVersionResult;

    /// <summary>Model has no stations.</summary>
    public sealed record NoStationModel : ApplyDetectedVersionResult;

    /// <summary>The detected version is not licensed.</summary>
    public sealed record NotLicensed(ISensorPlateVersion Version) : ApplyDetectedVersionResult;

    /// <summary>Persistence failed.</summary>
    public sealed record PersistenceFailed(Exception Cause) : ApplyDetectedVersionResult;
}
