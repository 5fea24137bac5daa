using UnitsNet;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis;

/// <summary>
/// Applies tilt compensation to force plate measurements using Rxy rotation matrix.
/// Tilt rotates the force/moment vectors to a plate-aligned coordinate system.
/// </summary>
public static class ForcePlateTiltCompensation
{
    /// <summary>
    /// Applies tilt compensation to a force sample using the Rxy rotation matrix.
    /// </summary>
    /// <param name="sample">Raw force sample.</param>
    /// <param name="tiltAngle">Tilt angle around X axis.</param>
    /// <returns>Tilt-compensated force sample where forces are in plate coordinate system.</returns>
    public static ForceSample ApplyTiltCompensation(ForceSample sample, Angle tiltAngle)
    {
        // Exact zero skips the trigonometry and returns the same sample instance unchanged.
        if (tiltAngle.Radians == 0)
        {
            return sample;
        }

        var cosA = Math.Cos(tiltAngle.Radians);
        var sinA = Math.Sin(tiltAngle.Radians);

        // Rotation matrix Rxy (rotation around X axis):
        // [1,    0,     0   ]
        // [0,  cos(α), -sin(α)]
        // [0,  sin(α),  cos(α)]
        //
        // Apply to force vector [Fx, Fy, Fz]:
        // Fx' = Fx
        // Fy' = Fy * cos(α) - Fz * sin(α)
        // Fz' = Fy * sin(α) + Fz * cos(α)

        var fx = sample.Fx;
        // Example: tilt 90° gives cos 0 and sin 1, so Fy' = -Fz and Fz' = Fy; X components are
        // never changed.
        var fy = Force.FromNewtons( cosA * sample.Fy.Newtons - sinA * sample.Fz.Newtons);
        var fz = Force.FromNewtons(sinA * sample.Fy.Newtons + cosA * sample.Fz.Newtons);

        var mx = sample.Mx;
        // Moments use the same rotation as forces so both stay in one frame.
        var my = Torque.FromNewtonMeters(cosA * sample.My.NewtonMeters - sinA * sample.Mz.NewtonMeters);
        var mz = Torque.FromNewtonMeters(sinA * sample.My.NewtonMeters + cosA * sample.Mz.NewtonMeters);

        return new ForceSample(fx, fy, fz, mx, my, mz, sample.Time);
    }

    /// <summary>
    /// Applies tilt compensation to a synchronized N-force sample.
    /// Each plate gets its specific tilt angle from the provided array.
    /// </summary>
    /// <param name="sample">Synchronized force sample.</param>
    /// <param name="tiltAngles">Tilt angles for each plate.</param>
    /// <returns>Tilt-compensated synchronized sample.</returns>
    internal static SynchronizedNForceSample ApplyTiltCompensation(SynchronizedNForceSample sample, Angle[]? tiltAngles)
    {
        // Null or empty angles mean no compensation and return the input sample itself.
        if (tiltAngles is null || tiltAngles.Length == 0)
        {
            return sample;
        }

        // Angles are matched to plates by index, so a count mismatch throws rather than pairing
        // the wrong plates.
        if (tiltAngles.Length != sample.Count)
        {
            throw new ArgumentException($"Tilt angle count ({tiltAngles.Length}) must match plate count ({sample.Count})", nameof(tiltAngles));
        }

        var compensated = new ForceSample[sample.Count];
        Guid[] newLayoutIds = new Guid[sample.Count];
        for (var i = 0; i < sample.Count; i++)
        {
            compensated[i] = ApplyTiltCompensation(sample[i], tiltAngles[i]);
            // Layout ids are copied in the same order so each compensated sample keeps its plate
            // identity.
            newLayoutIds[i] = sample.GetLayoutIdByIndex(i);
        }

        return new SynchronizedNForceSample(compensated, newLayoutIds);
    }
}
