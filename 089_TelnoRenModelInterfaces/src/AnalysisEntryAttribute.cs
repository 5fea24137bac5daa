using MelraLin.MotionCatalyst.DomainModel.Protocol;

namespace TelnoRen.Model.Interfaces;

/// <summary>
/// Marks an analysis entry (data box) class with the protocols and presentation modes it is offered
/// in, the sensor plate versions it accepts and the kind of data it needs. Read by reflection when
/// the entries for a protocol are listed.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class AnalysisEntryAttribute : Attribute
{
    /// <summary>
    /// The protocols the entry is offered for; <see cref="Protocols.All"/> offers it for every one.
    /// </summary>
    public Protocols Protocols { get; set; }

    /// <summary>
    /// The presentation modes the entry is offered in.
    /// </summary>
    public DataBoxPresentationMode Usage { get; set; }

    /// <summary>
    /// Experimental entries are never offered.
    /// </summary>
    public bool IsExperimental { get; set; }

    /// <summary>
    /// Hides the entry whenever the take has force data.
    /// </summary>
    public bool HideWhenForceData { get; set; }

    /// <summary>
    /// Force plate version types the entry accepts; empty accepts any force plate.
    /// </summary>
    public Type[] AllowedForcePlates { get; set; } = [];

    /// <summary>
    /// Pressure pad version types the entry accepts; empty accepts any pressure pad.
    /// </summary>
    public Type[] AllowedPressurePads { get; set; } = [];

    /// <summary>
    /// The entry is offered only when the take has force data.
    /// </summary>
    public bool UsesOnlyForceData { get; set; }

    /// <summary>
    /// The entry is offered only when the take has pressure data.
    /// </summary>
    public bool UsesOnlyPressureData { get; set; }

    /// <summary>
    /// The entry is offered when the take has force or pressure data.
    /// </summary>
    public bool UsesPressureOrForceData { get; set; }
}
