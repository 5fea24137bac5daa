/*
 * Carries one suggested shaft together with optional measured values held as UnitsNet quantities,
 * so each value keeps its own unit.
 */
using UnitsNetMass = UnitsNet.Mass;
using UnitsNetSpeed = UnitsNet.Speed;
using UnitsNetDuration = UnitsNet.Duration;
using UnitsNetRatio = UnitsNet.Ratio;
using UnitsNetForce = UnitsNet.Force;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

public sealed record PelviRaSuggestedShaft
{
    public  PelviRaSuggestedShaft()
    {}

    public PelviRaShaftDescription Shaft { get; init; }

    public UnitsNetMass? StaticMass { get; init; }

    public UnitsNetSpeed? LateralSpeed { get; init; }

    public UnitsNetSpeed? PeakLateralSpeed { get; init; }

    public UnitsNetDuration? PeakLateralTime { get; init; }

    /// <summary>
    /// This is typed as a UnitsNet Ratio, a dimensionless value, unlike PeakForce below.
    /// </summary>
    public UnitsNetRatio? VerticalForce { get; init; }

    public UnitsNetForce? PeakForce { get; init; }
}
