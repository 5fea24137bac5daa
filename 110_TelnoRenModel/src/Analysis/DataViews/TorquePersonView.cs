using System.Reactive.Linq;
using System.Diagnostics.CodeAnalysis;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MathNet.Spatial.Euclidean;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToTorque;
using UnitsNet.Units;
using MelraLin.Utils.Extensions.ObservableSelect;
using DynamicData.Kernel;
using Vector3D = MathNet.Spatial.Euclidean.Vector3D;

namespace TelnoRen.Model.Analysis.DataViews;

/// <summary>
///     Moment (torque) at the COP with respect to the foot origin.
///     M = M + F × (COP - origin)
/// </summary>
public sealed class TorquePersonView : ITorquePersonView
{
    /// <summary>
    /// Torque is paired with COP samples by exact time equality through Join. Force samples with no
    /// COP at the same time are dropped, and times that appear more than once give one output per
    /// matching pair.
    /// </summary>
    public TorquePersonView(
        [NotNull] IForcePlateView forcePlateView,
        [NotNull] ICenterOfPressureAnalysis copView)
    {
        ArgumentNullException.ThrowIfNull(forcePlateView);
        ArgumentNullException.ThrowIfNull(copView);

        LayoutName = forcePlateView.LayoutName;

        Samples = copView.CenterOfPressure
            .SelectOpt(a => (IReadOnlyList<TimeSample<Torque>>)
                ((IForcePlateViewBase)forcePlateView).Data
                    .Join(a.CopSamples,
                        v => v.Time,
                        v => v.Time,
                        (force, cop) =>
                        {
                            // Frames whose COP cannot be resolved still produce a sample, with
                            // zero torque, so the output timeline stays continuous.
                            var torque = cop.Cop.HasValue
                                ? CalculateFreeMoment(force, cop.Cop.Value)
                                : Torque.Zero;
                            return new TimeSample<Torque>(force.Time, torque);
                        })
                    .ToList())
            .Replay(1)
            .RefCount();
    }

    /// <summary>
    ///     Combined forceplates.
    /// </summary>
    public TorquePersonView([NotNull] ICombinedForcePlateView combinedForcePlateView)
    {
        ArgumentNullException.ThrowIfNull(combinedForcePlateView);
        LayoutName = combinedForcePlateView.LayoutName;
        // The samples are computed once, in the constructor and not on subscribe, and wrapped as a
        // single present value.
        Samples = Observable.Return(Optional<IReadOnlyList<TimeSample<Torque>>>.Create(
            BuildTorqueSamples(combinedForcePlateView.Data))).Replay(1).RefCount();
    }

    /// <summary>
    ///     Single forceplate.
    /// </summary>
    public TorquePersonView([NotNull] IForcePlateView forcePlateView)
    {
        ArgumentNullException.ThrowIfNull(forcePlateView);
        LayoutName = forcePlateView.LayoutName;
        Samples = Observable.Return(Optional<IReadOnlyList<TimeSample<Torque>>>.Create(
            BuildTorqueSamples(forcePlateView.Data))).Replay(1).RefCount();
    }

    private static List<TimeSample<Torque>> BuildTorqueSamples(
        IReadOnlyList<ForceSample> data)
    {
        var result = new List<TimeSample<Torque>>(data.Count);
        for (var i = 0; i < data.Count; i++)
        {
            var force = data[i];
            // Position the force Fz vector is applied at
            var cop = force.CalculateCOP(Length.Zero);
            var torque = CalculateFreeMoment(force, cop);
            result.Add(new TimeSample<Torque>(force.Time, torque));
        }

        return result;
    }

    /// <inheritdoc />
    public string LayoutName { get; }

    /// <inheritdoc />
    public IObservable<Optional<IReadOnlyList<TimeSample<Torque>>>> Samples { get; }

    /// <summary>
    /// Calculates the free moment (Mz) of a COP relative to the given Length2d.
    /// </summary>
    /// <param name="force">Force sample containing Fx, Fy, Fz (N) and Mx, My, Mz (N m).</param>
    /// <param name="cop">COP in SI meters relative to the desired reference frame, or null if COP is not resolvable for the current frame.</param>
    /// <returns>Free moment in N m along the Z axis.</returns>
    public static Torque CalculateFreeMoment(ForceSample force, Length2d? cop)
    {
        var measuredMoment = new Vector3D(force.Mx.NewtonMeters, force.My.NewtonMeters, force.Mz.NewtonMeters);
        // A null COP becomes the zero vector, so the correction term is zero and the result is
        // just the measured Mz.
        var copVec = cop is not null
            ? new Vector3D(cop.Value.X.Meters, cop.Value.Y.Meters, 0)
            : default(Vector3D);
        var force_vector = new Vector3D(force.Fx.Newtons, force.Fy.Newtons, force.Fz.Newtons);
        // F × COP with COP = (x, y, 0) gives a Z component of Fx·y − Fy·x. For example, Fx = 10 N,
        // Fy = 0, y = 0.1 m gives a correction of 1 N·m.
        var correction = force_vector.CrossProduct(copVec);

        var free_moment = measuredMoment + correction;

        // Only the Z component is returned. X and Y are computed but not used.
        return free_moment.Z.NewtonMeters();
    }
}
