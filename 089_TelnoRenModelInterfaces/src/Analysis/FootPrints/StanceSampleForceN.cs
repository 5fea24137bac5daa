/*
 * Wraps a StanceSampleForce built from the same time, centers and handedness, and adds an optional
 * list of per-plate centers of pressure. Every IStanceSample member forwards to the inner sample,
 * so the left-handed swap and the stance math happen there. The plate list is kept apart from that
 * and is not swapped.
 */
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;
using StanceOrientation = MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints.StanceOrientation;

public sealed
    class StanceSampleForceN : IStanceSample
{
    private readonly StanceSampleForce _inner;

    public StanceSampleForceN(TimeSpan time, Length2d? leftFootCenter, Length2d? rightFootCenter, bool isLeftHanded, IReadOnlyList<Length2d?>? copsPerPlate)
    {
        // The list is stored unchanged; it may be null and is not reordered for left-handed
        // subjects.
        CopsPerPlate = copsPerPlate;

        _inner = new StanceSampleForce(time, leftFootCenter, rightFootCenter, isLeftHanded);
    }

    public IReadOnlyList<Length2d?>? CopsPerPlate { get; }

    public TimeSpan Time => _inner.Time;
    public bool IsValid => _inner.IsValid;
    public Length2d? LeftFootCenter => _inner.LeftFootCenter;
    public Length2d? RightFootCenter => _inner.RightFootCenter;
    public Angle? StanceAngle => _inner.StanceAngle;
    public Length? StanceDepth => _inner.StanceDepth;
    public Length? StanceWidth => _inner.StanceWidth;
    public Length2d Center => _inner.Center;
    public StanceOrientation Orientation => _inner.Orientation;
}
