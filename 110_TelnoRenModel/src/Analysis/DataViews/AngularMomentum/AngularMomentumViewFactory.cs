/*
 * Builds an angular-momentum view from force-plate samples through a chain of
 * interpolate-then-integrate steps. Each sample is first taken relative to the average stand-still
 * force. The differences are divided by the stand-still weight in kilogram-force to give a
 * centre-of-mass acceleration, which is integrated twice, starting from the given initial centre
 * of mass, into velocity and position. Torques about the centre of pressure are integrated into
 * angular momentum, divided by a per-sample inertia into angular velocity, then differentiated and
 * integrated into angular acceleration and angle. Any exception yields the empty view.
 */
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Profiling;
using MathNet.Numerics.Interpolation;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Utils;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Types;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using UnitsNet;
using Length3 = TelnoRen.Model.Interfaces.Types.Length3;

namespace TelnoRen.Model.Analysis.DataViews.AngularMomentum;

public static class AngularMomentumViewFactory
{
    /// <summary>
    /// interpolation selects the method AnalysisTools.Interpolate uses for every curve built below,
    /// so changing it alters all derived quantities, not just how the output is sampled.
    /// </summary>
    public static AngularMomentumView Create(
        IReadOnlyList<ForceSample> forceData,
        ForceSample avgStandStillForce,
        Length3 initialCenterOfMass,
        InterpolationMethod interpolation = InterpolationMethod.Step)
    {
        // Any exception thrown during the computation is logged at debug level and turned into
        // AngularMomentumView.Empty, so it does not reach the caller.
        try
        {
            // Null or empty input returns before the profiling span starts, so these calls are not
            // profiled.
            if (forceData == null || forceData.Count == 0)
            {
                Log.Model.Debug("No force data.");
                return AngularMomentumView.Empty;
            }
            // The span covers the rest of the try block and is disposed when the block is left,
            // including when an exception jumps to the catch.
            using var _ = DotNetProfiler.SpanByCallerName();
            
            // Subtract stand-still
            var data = forceData
                .Select(x => new ForceSample(
                    avgStandStillForce.Fx - x.Fx,
                    avgStandStillForce.Fy - x.Fy,
                    avgStandStillForce.Fz - x.Fz,
                    avgStandStillForce.Mx - x.Mx,
                    avgStandStillForce.My - x.My,
                    avgStandStillForce.Mz - x.Mz,
                    x.Time)
                )
                .ToArray();

            // n sizes every per-sample array below; data is built one-to-one from forceData, so
            // forceData[i] later stays in range too.
            var n = data.Length;
            
            // Get time elapsed from first sample to each sample
            var sec = new double[n];
            for (var i = 0; i < n; i++)
            {
                sec[i] = data[i].Time.TotalSeconds;
            }

            // The stand-still vertical force stands in for the person's weight; for example, 686.5
            // N is about 70 kgf, and that number is the divisor for the accelerations and the
            // factor in the inertia below.
            var weight = avgStandStillForce.Fz;
            var personWeightKgf = weight.KilogramsForce;
            
            // Moment arms (lever arms) are measured relative to the plate surface.
            var plateCopX = new double[n];
            var plateCopY = new double[n];
            for (var i = 0; i < n; i++)
            {
                // When CalculateCOP returns null, the centre of pressure falls back to 0 m on both
                // axes rather than the sample being skipped, which keeps every array aligned with
                // sec.
                var cop = data[i].CalculateCOP(Length.Zero);
                plateCopX[i] = cop?.X.Meters ?? 0;
                plateCopY[i] = cop?.Y.Meters ?? 0;
            }

            // The z curve is built from zeros, so the CoP always lies in the plate plane.
            var copIpol = new Xyz<IInterpolation>(
                    AnalysisTools.Interpolate(interpolation, sec, plateCopX),
                    AnalysisTools.Interpolate(interpolation, sec, plateCopY),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(_ => 0.0))
            );

            // Center-of-mass interpolation
            var comAccelIpol = new Xyz<IInterpolation>(
                AnalysisTools.Interpolate(interpolation, sec, data.Select(x => x.Fx.Newtons / personWeightKgf)),
                AnalysisTools.Interpolate(interpolation, sec, data.Select(x => x.Fy.Newtons / personWeightKgf)),
                AnalysisTools.Interpolate(interpolation, sec, data.Select(x => x.Fz.Newtons / personWeightKgf)));
            
            // Each velocity knot is the integral of the acceleration curve up to that sample time,
            // re-interpolated so the next stage can integrate it again. Accelerations are newtons
            // divided by kilogram-force: a 35 N difference with a 70 kgf weight gives 0.5, and a
            // constant 0.5 over 0.2 s gives a velocity of 0.1.
            var comVelIpol = new Xyz<IInterpolation>(
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => comAccelIpol.X.Integrate(sec))),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => comAccelIpol.Y.Integrate(sec))),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => comAccelIpol.Z.Integrate(sec)))
            );
            
            // Position adds initialCenterOfMass to the integrated velocity, so that point is the
            // offset of the whole position curve.
            var comIpol = new Xyz<IInterpolation>(
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => comVelIpol.X.Integrate(sec) + initialCenterOfMass.X.Meters)),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => comVelIpol.Y.Integrate(sec) + initialCenterOfMass.Y.Meters)),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => comVelIpol.Z.Integrate(sec) + initialCenterOfMass.Z.Meters))
            );
            
            // comSamples are read back from the interpolated position, while copSamples are
            // recomputed directly from the samples with z fixed at 0.
            var comSamples = new Length3[n];
            var copSamples = new Length3[n];
            for (var i = 0; i < n; i++)
            {
                var s = sec[i];
                comSamples[i] = InterpolateLength3(comIpol, s);
                // This call reads forceData, so the arm ends at the CoP of the original samples,
                // not at that of the stand-still-subtracted values held in data.
                var copLocal = forceData[i].CalculateCOP(Length.Zero);
                copSamples[i] = new Length3(copLocal?.X ?? Length.Zero, copLocal?.Y ?? Length.Zero, Length.Zero);
            }

            // Torques about plate COP, including the vertical contribution.
            var torqueX = new double[n];
            var torqueY = new double[n];
            var torqueZ = new double[n];
            for (var i = 0; i < n; i++)
            {
                var sample = forceData[i];
                var com = comSamples[i];
                var cop = copSamples[i];

                var rx = (cop - com).X;
                var ry = (com - cop).Y;
                var rz = (cop - com).Z;

                // The plate force axes are remapped for the torque terms: negated vertical force
                // becomes the x component, Fy stays, and Fx becomes z.
                var fx = -sample.Fz;
                var fy = sample.Fy;
                var fz = sample.Fx;
                var fTorqueX = -fy * rz;

                // The X and Y torques are products of these remapped forces and arms, while the Z
                // torque is the plate's own moment Mz from the original sample, with no arm.
                torqueX[i] = (fx * ry + fTorqueX).NewtonMeters;
                torqueY[i] = (fx * rx + fz * rz).NewtonMeters;
                torqueZ[i] = sample.Mz.NewtonMeters;
            }

            var torqueIpol = new Xyz<IInterpolation>(
                    AnalysisTools.Interpolate(interpolation, sec, torqueX),
                    AnalysisTools.Interpolate(interpolation, sec, torqueY),
                    AnalysisTools.Interpolate(interpolation, sec, torqueZ)
            );
            
            // Angular momentum
            var angMom0 = new Xyz<double>(0, 0, 0);
            // With angMom0 at zero, angular momentum is just the torque integral up to each
            // sample; for example, a constant 2 N·m held for 0.5 s adds 1.
            var angMomIpol = new Xyz<IInterpolation>(
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => torqueIpol.X.Integrate(sec) + angMom0.X)),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => torqueIpol.Y.Integrate(sec) + angMom0.Y)),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => torqueIpol.Z.Integrate(sec) + angMom0.Z))
            );
            
            // Angular velocity per sample
            var inertia = new double[n];
            for (var i = 0; i < n; i++)
            {
                var s = sec[i];
                // Inertia treats the person as a point mass at the CoM. With 70 kgf and a CoM at
                // (0.1, 0, 1.0) m over a CoP at the origin, the squared arm is 1.01 m² and the
                // inertia is 70.7.
                var com = InterpolateLength3(comIpol, s);
                var cop = new Length3(Length.FromMeters(copIpol.X.Interpolate(s)), Length.FromMeters(copIpol.Y.Interpolate(s)), Length.Zero);
                // The squared distance is zero when the centre of mass coincides with the centre
                // of pressure. The inertia is then zero, and the later division by it produces a
                // non-finite value, which Sanitize is applied to.
                inertia[i] = personWeightKgf * TorqueArmSquared(com, cop);
            }

            var angVelXSamples = new double[n];
            var angVelYSamples = new double[n];
            var angVelZSamples = new double[n];
            for (var i = 0; i < n; i++)
            {
                var s = sec[i];
                var moi = inertia[i];
                // All three axes share one scalar inertia per sample, so a zero inertia zeroes the
                // angular velocity on every axis at once.
                angVelXSamples[i] = (angMomIpol.X.Interpolate(s) / moi).Sanitize();
                angVelYSamples[i] = (angMomIpol.Y.Interpolate(s) / moi).Sanitize();
                angVelZSamples[i] = (angMomIpol.Z.Interpolate(s) / moi).Sanitize();
            }

            // This angular-velocity curve, already free of non-finite values, is the single source
            // for both angular acceleration, by differentiation, and angle, by integration from
            // zero.
            var angVelIpol = new Xyz<IInterpolation>(
                    AnalysisTools.Interpolate(interpolation, sec, angVelXSamples),
                    AnalysisTools.Interpolate(interpolation, sec, angVelYSamples),
                    AnalysisTools.Interpolate(interpolation, sec, angVelZSamples)
            );
            
            // Angular acceleration
            var angAccIpol = new Xyz<IInterpolation>(
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => angVelIpol.X.Differentiate(sec))),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => angVelIpol.Y.Differentiate(sec))),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => angVelIpol.Z.Differentiate(sec)))
            );
            
            // Angle
            var angle0 = new Xyz<double>(0, 0, 0);
            var angleIpol = new Xyz<IInterpolation>(
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => angVelIpol.X.Integrate(sec) + angle0.X)),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => angVelIpol.Y.Integrate(sec) + angle0.Y)),
                    AnalysisTools.Interpolate(interpolation, sec, sec.Select(sec => angVelIpol.Z.Integrate(sec) + angle0.Z))
            );


            // One output sample is produced for each input time, and every quantity is read back
            // from its interpolation at that original sample time.
            return new AngularMomentumView(
                sec.Select(sec => new AngularMomentumViewSample(
                    TimeSpan.FromSeconds(sec),
                    new Xyz<UnitsNet.Acceleration>(
                        UnitsNet.Acceleration.FromMetersPerSecondSquared(comAccelIpol.X.Interpolate(sec)),
                        UnitsNet.Acceleration.FromMetersPerSecondSquared(comAccelIpol.Y.Interpolate(sec)),
                        UnitsNet.Acceleration.FromMetersPerSecondSquared(comAccelIpol.Z.Interpolate(sec))),
                    new Xyz<UnitsNet.Speed>(
                        UnitsNet.Speed.FromMetersPerSecond(comVelIpol.X.Interpolate(sec)),
                        UnitsNet.Speed.FromMetersPerSecond(comVelIpol.Y.Interpolate(sec)),
                        UnitsNet.Speed.FromMetersPerSecond(comVelIpol.Z.Interpolate(sec))),
                    InterpolateLength3(comIpol, sec),
                    new Length3(
                        Length.FromMeters(copIpol.X.Interpolate(sec)),
                        Length.FromMeters(copIpol.Y.Interpolate(sec)),
                        Length.Zero),
                    new Xyz<UnitsNet.Torque>(
                        UnitsNet.Torque.FromNewtonMeters(torqueIpol.X.Interpolate(sec)),
                        UnitsNet.Torque.FromNewtonMeters(torqueIpol.Y.Interpolate(sec)),
                        UnitsNet.Torque.FromNewtonMeters(torqueIpol.Z.Interpolate(sec))),
                    new Xyz<AngularAcceleration>(
                        AngularAcceleration.FromRadiansPerSecondSquared(angAccIpol.X.Interpolate(sec)),
                        AngularAcceleration.FromRadiansPerSecondSquared(angAccIpol.Y.Interpolate(sec)),
                        AngularAcceleration.FromRadiansPerSecondSquared(angAccIpol.Z.Interpolate(sec))),
                    new Xyz<UnitsNet.RotationalSpeed>(
                        UnitsNet.RotationalSpeed.FromRadiansPerSecond(angVelIpol.X.Interpolate(sec)),
                        UnitsNet.RotationalSpeed.FromRadiansPerSecond(angVelIpol.Y.Interpolate(sec)),
                        UnitsNet.RotationalSpeed.FromRadiansPerSecond(angVelIpol.Z.Interpolate(sec))),
                    new Xyz<AngularMomentumValue>(
                        new AngularMomentumValue(angMomIpol.X.Interpolate(sec)),
                        new AngularMomentumValue(angMomIpol.Y.Interpolate(sec)),
                        new AngularMomentumValue(angMomIpol.Z.Interpolate(sec))),
                    new Xyz<UnitsNet.Angle>(
                        UnitsNet.Angle.FromRadians(angleIpol.X.Interpolate(sec)),
                        UnitsNet.Angle.FromRadians(angleIpol.Y.Interpolate(sec)),
                        UnitsNet.Angle.FromRadians(angleIpol.Z.Interpolate(sec))))
            ).ToArray());
        }
        catch (Exception e)
        {
            // The exception is only logged at debug level, so to the caller a failed build looks
            // the same as empty input.
            Log.Model.Debug(e, "Error creating angular momentum view.");
            return AngularMomentumView.Empty;
        }
    }

    /// <summary>
    /// Evaluates the three axis curves at one time and wraps the metre values as lengths.
    /// </summary>
    private static Length3 InterpolateLength3(Xyz<IInterpolation> ipol, double seconds)
    {
        return new Length3(
            Length.FromMeters(ipol.X.Interpolate(seconds)),
            Length.FromMeters(ipol.Y.Interpolate(seconds)),
            Length.FromMeters(ipol.Z.Interpolate(seconds)));
    }

    /// <summary>
    /// Returns the squared distance in square metres, not the distance, so it feeds the inertia
    /// directly; the direction of r does not affect the result.
    /// </summary>
    private static double TorqueArmSquared(Length3 com, Length3 cop)
    {
        var r = com - cop;
        var x = r.X.Meters;
        var y = r.Y.Meters;
        var z = r.Z.Meters;
        return x * x + y * y + z * z;
    }

    /// <summary>
    /// A zero moment of inertia gives NaN or infinity; such samples become 0.
    /// </summary>
    private static double Sanitize(this double value) => double.IsFinite(value) ? value : 0d;
}
