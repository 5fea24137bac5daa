/*
 * Bundles one time step of angular momentum pipeline output as an immutable struct: linear and
 * angular kinematics, torque, orientation, and the centers of mass and pressure. The constructor
 * stores the inputs and derives the offset between the two centers, and WithTime rebuilds the
 * sample through that constructor so only the time changes.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Types;
using UnitsNet;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;

/// <summary>
/// Per-sample output of the angular momentum pipeline. Contains every intermediate quantity that
/// is needed to visualize angular momentum.
/// </summary>
public readonly struct AngularMomentumViewSample : ITimeSample<AngularMomentumViewSample>
{
    /// <summary>
    /// Parameter order differs from property order: angular velocity and momentum come after
    /// angular acceleration, and WithTime passes its arguments positionally in this order.
    /// </summary>
    public AngularMomentumViewSample(
        TimeSpan time,
        Xyz<Acceleration> acceleration,
        Xyz<Speed> velocity,
        Length3 centerOfMass,
        Length3 centerOfPressure,
        Xyz<Torque> torque,
        Xyz<AngularAcceleration> angularAcceleration,
        Xyz<RotationalSpeed> angVel,
        Xyz<AngularMomentumValue> angMom,
        Xyz<Angle> angle)
    {
        AngularVelocity = angVel;
        AngularMomentum = angMom;
        Time = time;
        CenterOfMass = centerOfMass;
        CenterOfPressure = centerOfPressure;
        // Reads the two properties assigned just above, so those assignments must stay before this
        // line; WithTime recomputes it from the same values, so it stays consistent after
        // retiming.
        CenterOfMassAndCenterOfPressureDelta = CenterOfMass - CenterOfPressure;
        Acceleration = acceleration;
        Velocity = velocity;
        Torque = torque;
        AngularAcceleration = angularAcceleration;
        Angle = angle;
    }

    public Xyz<Torque> Torque { get; }

    public Xyz<RotationalSpeed> AngularVelocity { get; }

    public Xyz<AngularMomentumValue> AngularMomentum { get; }

    public TimeSpan Time { get; }

    public Length3 CenterOfMass { get; }

    public Length3 CenterOfPressure { get; }

    public Length3 CenterOfMassAndCenterOfPressureDelta { get; }

    public Xyz<Acceleration> Acceleration { get; }

    public Xyz<Speed> Velocity { get; }

    public Xyz<AngularAcceleration> AngularAcceleration { get; }

    public Xyz<Angle> Angle { get; }

    /// <inheritdoc />
    public AngularMomentumViewSample WithTime(TimeSpan time) => new(
        time,
        Acceleration,
        Velocity,
        CenterOfMass,
        CenterOfPressure,
        Torque,
        AngularAcceleration,
        AngularVelocity,
        AngularMomentum,
        Angle);
}
