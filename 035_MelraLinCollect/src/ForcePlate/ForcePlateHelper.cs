using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Model.Interfaces.Analysis;

using UnitsNet;

using ForceData = MelraLin.Collect.Core.ForcePlate.ForceData;
using MelraLin.Utils.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Math;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;
using ForcePlateDataChannels = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForcePlateDataChannels;

namespace MelraLin.Collect.ForcePlate;

/// <summary>
///     The purpose of this class is to help interpret FP data, allowing different versions of AMTI
///     to be handled correctly.
///     The goal of classes such as this is to isolate all calls to specific versions to a single place, goes some
///     way to achieving polymorphism. High level code can use the data agnostically (does not need to know
///     about version) and all calls to code that needs versioning is
///     1) Easy to implement adding support for new version
///     2) Easy to find referers, because it will be easy to find dependents of a specific version.
/// </summary>
public static class ForcePlateHelper {
    /// <summary>
    /// Samples whose absolute vertical force is below this many newtons are treated as unreliable
    /// for CoP. The check uses the magnitude, so -60 N passes and 49.9 N does not.
    /// </summary>
    private const double MinimumVerticalForceThreshold = 50.0;
    /// <summary>
    /// This is a lower floor used only by the raw CoP path. It only keeps the division away from
    /// near-zero Fz there, while callers apply the 50 N rule themselves.
    /// </summary>
    private const double CopMinimumVerticalForceFloor = 5.0;

    /// <summary>
    ///     Minimum vertical (Fz) magnitude for which the pressure-based CoP formula
    ///     is trustworthy. Both sagittal-plane gain ratios tangens = |Fx/Fz| and
    ///     tangens = |Fy/Fz| amplify the 1-sigma per-sample noise on Fx/Fy by roughly
    ///     1/|Fz|; at |Fz| &lt; this threshold the noise term exceeds 10 mm 1-sigma,
    ///     which is the repro root cause for 50-80 mm spikes at min(fz) less than 50-70 N
    ///     (see _all_samples/RESULTS.md).
    ///     Samples below this threshold are excluded from CoP computation by
    ///     <see cref="ForceCalculations.GetCopTrajectoryFromPlates" />.
    ///     50 N is well below any real stance Fz (body weight in Newtons), so true contact
    ///     is never gated.
    /// </summary>
    public static Force MinimumVerticalForceForCop => Force.FromNewtons( MinimumVerticalForceThreshold );

    /// <summary>
    ///     True iff <paramref name="fz" /> is large enough that both CoP formulas produce
    ///     reliable results. Applies the same 50 N threshold and sign-agnostic comparison
    ///     as <see cref="IsSampleValidForCoP(Force)" /> but accepts a scalar vertical force
    ///     rather than a <see cref="ForceSample" />.  Used by the multi-plate path in
    ///     <see cref="ForceCalculations.GetCoPFromAllForcePlatesSum(Types.ForceMomentCalculationMethod, TelnoRen.Model.Interfaces.Analysis.IPointBasedAnalysis)" />
    ///     where the vertical force is computed as a sum across plates rather than read from a
    ///     single plate's <see cref="ForceSample" />.
    /// </summary>
    /// <param name="fz">Vertical force; sign-agnostic.</param>
    public static bool IsForceReliable( Force fz ) =>
        Math.Abs( fz.Newtons ) >= MinimumVerticalForceThreshold;


    /// <summary>
    ///     Try get the forceSamples from the <paramref name="forceData" />.
    ///     Also rotates by the rotation in the <paramref name="forceData" />.
    /// </summary>
    /// <param name="forceData"></param>
    /// <param name="forcePlateVersion">The version </param>
    /// <returns></returns>
    public static IReadOnlyList<ForceSample> GetForceSamples( [NotNull] ForceData forceData,
        [NotNull] IForcePlateVersion forcePlateVersion
    ) {
        IEnumerable<RawForceSample> frames = forceData.GetFrames();

        // Rotation is applied to the converted samples, not to the raw frames, so the mounting
        // angle always acts in the TelnoRen coordinate system.
        IReadOnlyList<ForceSample> rotated = GetForceSamples( frames, forcePlateVersion ).Rotate( forceData.RotationCcw );

        return rotated;
    }

    public static IReadOnlyList<ForceSample> GetForceSamples( [NotNull] IEnumerable<RawForceSample> input,
        [NotNull] IForcePlateVersion forcePlateVersion ) {
        ArgumentNullException.ThrowIfNull( input );
        ArgumentNullException.ThrowIfNull( forcePlateVersion );

        IReadOnlyList<ForceSample>? result = TryGetForceSamples( input, forcePlateVersion );

        // Null comes back only for a DataVersion the switch does not list, so that case is
        // reported as not implemented rather than as an empty list.
        return result == null ? throw new NotImplementedException() : result;
    }

    /// <summary>
    ///     The AMTI force plate software AMTI NetForce is inconsistent in the naming of axes versus the demonstrations in the
    ///     user manual.
    ///     We have to remap the axes from the names they are given in the AMTI NetForce user interface to the names they
    ///     should have according to the demonstration/right hand rule
    /// </summary>
    public static ForceSample GetForceSampleFromRawForceV2( [NotNull] RawForceSample frame, ForcePlateDataVersion forcePlateDataVersion ) {
        ArgumentNullException.ThrowIfNull( frame );

        // V2 channels hold newtons and newton-metres at indices 0 to 5. Reading a V0 or V1 frame
        // this way would pick the wrong channels and units, so it is rejected.
        if( forcePlateDataVersion != ForcePlateDataVersion.V2 ) {
            throw new NotSupportedException(
                "Can only get frames of v2 from force plate data version 2. Got version: " + forcePlateDataVersion
                );
        }

        Force FlXIn = Force.FromNewtons( frame[0] );
        Force FlYIn = Force.FromNewtons( frame[1] );

        Force FlZ = Force.FromNewtons( frame[2] );
        Torque MlX = Torque.FromNewtonMeters( frame[3] );
        Torque MlY = Torque.FromNewtonMeters( frame[4] );

        Torque MlZ = Torque.FromNewtonMeters( frame[5] );

        // Only Fx, Fy, Mx and My are remapped. Fz and Mz keep their sign and index.
        TransformCoordinateSystemFromTorbetroToTelnoRen( ref FlXIn, ref FlYIn, ref MlX, ref MlY );

        return new ForceSample( FlXIn, FlYIn, FlZ, MlX, MlY, MlZ, frame.Time );
    }

    /// <summary>
    ///     Converts a <see cref="ForceSample" />
    ///     to a new <see cref="RawForceSample" /> with Version 2 layout.
    /// </summary>
    /// <param name="forceSample">
    ///     Force event
    /// </param>
    /// <returns>
    ///     Raw force sample with Version 2 layout.
    /// </returns>
    public static RawForceSample ForceSampleToRawForceSampleV2( ForceSample forceSample ) {
        Force Fx = forceSample.Fx;
        Force Fy = forceSample.Fy;

        Force Fz = forceSample.Fz;
        Torque Mx = forceSample.Mx;
        Torque My = forceSample.My;
        Torque Mz = forceSample.Mz;

        // This is the exact inverse of the remap in GetForceSampleFromRawForceV2, so reading the
        // raw sample back gives the same values up to float rounding.
        TransformCoordinateSystemFromTelnoRenToTorbetro( ref Fx, ref Fy, ref Mx, ref My );

        Force FxRawOut = Fx;
        Force FyRawOut = Fy;

        Force FzRawOut = Fz;
        Torque MxRawOut = Mx;
        Torque MyRawOut = My;
        Torque MzRawOut = Mz;

        // Values are narrowed to float, so a round trip through this layout can lose precision
        // compared with the double-based units.
        return new RawForceSample(
            ForcePlateDataChannels.V2Indices.AllChannels, ForcePlateDataChannels.V2Indices.AllChannelsLookup,
            new[] {
                (float)FxRawOut.Newtons, (float)FyRawOut.Newtons, (float)FzRawOut.Newtons, (float)MxRawOut.NewtonMeters,
                (float)MyRawOut.NewtonMeters, (float)MzRawOut.NewtonMeters
            }, forceSample.Time );
    }

    /// <summary>
    ///     Try to get the samples from the data in <paramref name="input" />.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="forcePlateVersion"></param>
    /// <returns>
    ///     null if deals with <see cref="ForcePlateDataVersion" /> that this method does not know about,
    ///     otherwise the samples.
    /// </returns>
    public static ForceSample? TryGetForceSamples( [NotNull] RawForceSample input, [NotNull] IForcePlateVersion forcePlateVersion ) {
        ArgumentNullException.ThrowIfNull( input );

        switch( forcePlateVersion.DataVersion ) {
            case ForcePlateDataVersion.V0:
            case ForcePlateDataVersion.V1:
                // This variant returns null for an unknown version instead of throwing, and the
                // caller decides how to handle it.
                return GetForceSampleFromRawForceV1OrV0( input, forcePlateVersion.DataVersion );
            case ForcePlateDataVersion.V2:
                return GetForceSampleFromRawForceV2( input, forcePlateVersion.DataVersion );
            default:
                return null;
        }
    }

    public static IReadOnlyList<ForceSample>? TryGetForceSamples( [NotNull] ForceData forceData,
        [NotNull] IForcePlateVersion forcePlateVersion ) {
        IReadOnlyList<ForceSample>? val = TryGetForceSamples( forceData.GetFrames(), forcePlateVersion );

        // A null from an unknown version is passed on without rotation.
        return val?.Rotate( forceData.RotationCcw );
    }

    /// <summary>
    ///     Try to get the samples from the data in <paramref name="input" />.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="forcePlateVersion"></param>
    /// <returns>
    ///     null if deals with <see cref="ForcePlateDataVersion" /> that this
    ///     method does not know about or version that is not supported by this method.
    ///     Otherwise the samples.
    /// </returns>
    public static IReadOnlyList<ForceSample>? TryGetForceSamples( [NotNull] this IEnumerable<RawForceSample> input, [NotNull] IForcePlateVersion forcePlateVersion
    ) {
        ArgumentNullException.ThrowIfNull( forcePlateVersion );

        switch( forcePlateVersion.DataVersion ) {
            case ForcePlateDataVersion.V0:
            case ForcePlateDataVersion.V1:
            case ForcePlateDataVersion.V2:
                // The count is only a capacity hint. A lazy sequence gets 0 and the collections
                // grow as needed.
                int inputCount = input is IReadOnlyCollection<RawForceSample> coll ? coll.Count : 0;

                HashSet<TimeSpan> timeKeys = new( inputCount );
                List<ForceSample> samples = new( inputCount );

                foreach( RawForceSample sample in input ) {
                    ForceSample forceSample = forcePlateVersion.DataVersion == ForcePlateDataVersion.V2
                        ? GetForceSampleFromRawForceV2( sample, forcePlateVersion.DataVersion )
                        : GetForceSampleFromRawForceV1OrV0( sample, forcePlateVersion.DataVersion );

                    // Samples are keyed by timestamp and the first sample at a given time wins.
                    // Later duplicates are dropped silently, so the output can be shorter than the
                    // input.
                    if( timeKeys.Add( forceSample.Time ) == true ) {
                        samples.Add( forceSample );
                    }
                }

                return samples;
        }

        // This is reached only for versions outside V0 to V2.
        return null;
    }

    private static bool TryGetForceSamples( [NotNull] RawForceSample sample, [NotNull] IForcePlateVersion forcePlateVersion,
        out ForceSample? result ) {
        ArgumentNullException.ThrowIfNull( sample );
        ArgumentNullException.ThrowIfNull( forcePlateVersion );

        switch( forcePlateVersion.DataVersion ) {
            case ForcePlateDataVersion.V0:
            case ForcePlateDataVersion.V1:
                result = GetForceSampleFromRawForceV1OrV0( sample, forcePlateVersion.DataVersion );

                return true;
            case ForcePlateDataVersion.V2:
                result = GetForceSampleFromRawForceV2( sample, forcePlateVersion.DataVersion );

                return true;
            default:
                result = null;

                return false;
        }
    }

    /// <summary>
    ///     Helper method that uses force &amp; CoP to calculate the corresponding moments
    /// </summary>
    /// <param name="mass"></param>
    /// <param name="cop"></param>
    /// <param name="thickness"></param>
    /// <param name="Fx"></param>
    /// <param name="Fy"></param>
    /// <param name="Mx"></param>
    /// <param name="My"></param>
    public static void CalculateMomentsFromCopAndForces(Mass mass,
        Length2d cop, Length thickness,
        Force Fx, Force Fy, out Torque Mx, out Torque My ) {
        // Mass is turned into a weight through kilograms-force, so 70 kg becomes about 686.5 N.
        // This overload therefore assumes the vertical force equals static body weight, not the
        // measured Fz.
        Force cog = Force.FromKilogramsForce( mass.Kilograms );
        Length z = thickness;

        // Moments are taken about the sensor origin, which sits thickness below the surface where
        // the CoP lies.
        Mx = cop.Y * cog - Fy * z;
        My = -cop.X * cog + Fx * z;

        return;
    }

    /// <summary>
    ///     Helper method that uses force &amp; CoP to calculate the corresponding moments
    /// </summary>
    /// <param name="cop"></param>
    /// <param name="thickness"></param>
    /// <param name="Fx"></param>
    /// <param name="Fy"></param>
    /// <param name="Fz"></param>
    /// <param name="Mx"></param>
    /// <param name="My"></param>
    public static void CalculateMomentsFromCopAndForces( Length2d cop, Length thickness,
        Force Fx, Force Fy, Force Fz, out Torque Mx, out Torque My ) {
        Length z = thickness;

        // Worked example: cop.Y = 0.1 m, Fz = 700 N, Fy = 20 N and z = 0.05 m give Mx = 70 - 1 =
        // 69 N·m. CalculateCopFromForceAndMoment turns this back into y = 0.1 m.
        Mx = cop.Y * Fz - Fy * z;
        My = -cop.X * Fz + Fx * z;

        return;
    }

    /// <summary>
    ///     Helper method that uses force moments to calculate the corresponding CoP.
    ///
    ///     Uses thickness-adjusted strain gauge positions; computes CoP relative to surface center,
    ///     independent of BodyForce library.
    /// </summary>
    /// <param name="Fx"></param>
    /// <param name="Fy"></param>
    /// <param name="Fz"></param>
    /// <param name="Mx"></param>
    /// <param name="My"></param>
    /// <param name="thickness"></param>
    /// <returns>
    ///     CoP in bottom/sensor-relative coordinates with +Y toward toe,
    ///     or null when the vertical force is too small or the result is not finite.
    /// </returns>
    /// <exception cref="ArgumentException"></exception>
    public static Length2d? CalculateCopFromForceAndMoment( Force Fx, Force Fy, Force Fz, Torque Mx, Torque My, Length thickness ) {
        // A negative thickness would move the reference plane above the surface, so it is rejected
        // before any result is produced.
        if( thickness < Length.Zero ) {
            throw new ArgumentException( "thickness must be >= 0", nameof( thickness ) );
        }

        // The gate runs before the division, so unreliable low-Fz samples never yield a CoP. This
        // is also what keeps Fz away from zero.
        if( IsForceReliable( Fz ) == false ) {
            return null;
        }

        Length z = thickness;

        // This shifts the moments from the sensor origin up to the top surface. With the example
        // values, 69 + 0.05 × 20 = 70 N·m.
        Torque MxFromTop = Mx + z * Fy;
        Torque MyFromTop = My - z * Fx;

        // Dividing by signed Fz keeps the CoP on the correct side when Fz is reported negative,
        // because the moments flip sign with it.
        double x = -MyFromTop.NewtonMeters / Fz.Newtons;
        double y = +MxFromTop.NewtonMeters / Fz.Newtons;

        // This still catches NaN or infinite inputs that get past the force gate.
        if( double.IsFinite( x ) == false || double.IsFinite( y ) == false ) {
            return null;
        }

        return new Length2d(
            Length.FromMeters( x ), Length.FromMeters( y )
            );
    }

    /// <summary>
    ///     Raw CoP = M/Fz with no threshold gating. Used only by the multi-plate-sum path,
    ///     where Fz is the sum across two plates and the threshold has already been applied
    ///     at the call site. NOT for general use: a direct caller bypasses the 50 N gate
    ///     and reintroduces the documented tangens-ratio spike at low |Fz|.
    ///     Visibility is internal so the debugger-helper assembly can call it.
    /// </summary>
    /// <param name="Fx"></param>
    /// <param name="Fy"></param>
    /// <param name="Fz"></param>
    /// <param name="Mx"></param>
    /// <param name="My"></param>
    /// <param name="thickness"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    internal static Length2d? CalculateCopFromForceAndMomentRaw( Force Fx, Force Fy, Force Fz, Torque Mx, Torque My, Length thickness ) {
        if( thickness < Length.Zero ) {
            throw new ArgumentException( "thickness must be >= 0", nameof( thickness ) );
        }

        // Only the 5 N floor applies here. A direct caller gets CoP values for 5 to 50 N that the
        // public method would reject.
        if( Math.Abs( Fz.Newtons ) < CopMinimumVerticalForceFloor ) {
            return null;
        }

        Length z = thickness;

        Torque MxFromTop = Mx + z * Fy;
        Torque MyFromTop = My - z * Fx;

        double x = -MyFromTop.NewtonMeters / Fz.Newtons;
        double y = +MxFromTop.NewtonMeters / Fz.Newtons;

        if( double.IsFinite( x ) == false || double.IsFinite( y ) == false ) {
            return null;
        }

        return new Length2d(
            Length.FromMeters( x ), Length.FromMeters( y )
            );
    }

    private static ForceSample GetForceSampleFromRawForceV1OrV0( [NotNull] RawForceSample frame, ForcePlateDataVersion forcePlateVersion ) {
        ArgumentNullException.ThrowIfNull( frame );

        if( forcePlateVersion != ForcePlateDataVersion.V0 && forcePlateVersion != ForcePlateDataVersion.V1 ) {
            throw new NotSupportedException(
                $"Can only get frames of v1 from force plate data versions 0 or 1. Got version: {forcePlateVersion}"
                );
        }

        // V0 and V1 channels are read as kilograms-force. They are passed to ForceV1ToForceSample
        // in the order 4, 5, 2, 3, 6, 7, 8, so the argument order must match that method's
        // parameters.
        return Force.FromKilogramsForce( frame[4] ).ForceV1ToForceSample(
            Force.FromKilogramsForce( frame[5] ),
            Force.FromKilogramsForce( frame[2] ),
            Force.FromKilogramsForce( frame[3] ),
            Force.FromKilogramsForce( frame[6] ),
            Force.FromKilogramsForce( frame[7] ),
            Force.FromKilogramsForce( frame[8] ),
            frame.Time
        );
    }


    /// <summary>
    ///     Get the <see cref="ForceSample" /> in specific force plate version;
    /// </summary>
    /// <param name="input"></param>
    /// <param name="forcePlateVersion">
    ///     The correct version is required to calculate the sample correctly. When called you must know
    ///     which version you are referring to.
    /// </param>
    /// <returns></returns>
    /// <exception cref="NotImplementedException">When asking for a version that is not yet implemented</exception>
    public static ForceSample GetForceSample( [NotNull] this RawForceSample input,
        [NotNull] IForcePlateVersion forcePlateVersion ) {
        ArgumentNullException.ThrowIfNull( input );
        ArgumentNullException.ThrowIfNull( forcePlateVersion );

        // When the call returns true, result has been assigned a sample, so the null-forgiving
        // operator holds.
        return TryGetForceSamples( input, forcePlateVersion, out ForceSample? result )
            ? result!
            : throw new NotImplementedException();
    }

    /// <summary>
    ///     This should be implemented as part of every <see cref="IForcePlateVersion" />
    ///     Run after the samples have been collected
    /// </summary>
    /// <param name="f"></param>
    /// <param name="rotateDegreesCcwAngle"></param>
    /// <returns></returns>
    public static IReadOnlyList<ForceSample> Rotate( this IReadOnlyList<ForceSample> f, Angle rotateDegreesCcwAngle ) {
        // A zero angle returns the same list instance without copying. This check also runs before
        // the null check, so a null list with zero angle comes back as null.
        if( rotateDegreesCcwAngle.Equals( Angle.Zero, Angle.Zero ) ) {
            return f;
        }

        if( f == null ) {
            return null!;
        }

        // Any non-zero angle produces a new array, and the input list is never modified.
        ForceSample[] result = new ForceSample[f.Count];

        for( int i = 0; i < f.Count; i++ ) {
            result[i] = Rotate( f[i], rotateDegreesCcwAngle );
        }

        return result;
    }

    /// <summary>
    ///     Experiments show that torque conventions seem to differ from force conventions when
    ///     operating in TelnoRen, this method
    ///     implements this quirk.
    /// </summary>
    /// <param name="f"></param>
    /// <param name="rotateDegreesCcwAngle"></param>
    /// <returns></returns>
    /// <exception cref="NotImplementedException"></exception>
    public static Xyz<Torque> Rotate( this Xyz<Torque> f, Angle rotateDegreesCcwAngle ) {
        // The angle is normalized so that -90 and 450 both act as 270. Only exact multiples of 90
        // are supported, so 45° or a value with floating-point noise such as 90.0000001 throws.
        double degrees = MathUtils.ModuloPos( rotateDegreesCcwAngle.Degrees, 360 );

        if( degrees == 0 ) {
            return f;
        }

        Torque Fx, Fy;

        switch( degrees ) {
            // For 90 degrees, (x, y) becomes (y, -x), so (1, 0) maps to (0, -1). The force and CoP
            // overloads use the same mapping.
            case 90:
                Fx = f.Y;
                Fy = -f.X;

                break;
            case 180:
                Fx = -f.X;
                Fy = -f.Y;

                break;
            case 270:
                Fx = -f.Y;
                Fy = f.X;

                break;
            default:
                throw new NotImplementedException();
        }

        return new Xyz<Torque>(
            Fx, Fy, f.Z
            );
    }

    /// <summary>
    ///     Rotate the vector counter-clock-wise by <paramref name="rotateDegreesCcwAngle" />
    ///     in the X-Y plane (2d rotation)
    /// </summary>
    /// <param name="f"></param>
    /// <param name="rotateDegreesCcwAngle"></param>
    /// <returns></returns>
    /// <exception cref="NotImplementedException"></exception>
    public static Xyz<Force> Rotate( this Xyz<Force> f, Angle rotateDegreesCcwAngle ) {
        double degrees = MathUtils.ModuloPos( rotateDegreesCcwAngle.Degrees, 360 );

        if( degrees == 0 ) {
            return f;
        }

        Force Fx, Fy;

        switch( degrees ) {
            // Keep these cases identical to the torque and ForceSample overloads. Mixed mappings
            // would rotate forces and moments inconsistently.
            case 90:
                Fx = f.Y;
                Fy = -f.X;

                break;
            case 180:
                Fx = -f.X;
                Fy = -f.Y;

                break;
            case 270:
                Fx = -f.Y;
                Fy = f.X;

                break;
            default:
                throw new NotImplementedException();
        }

        return new Xyz<Force>(
            Fx, Fy, f.Z
            );
    }

    /// <summary>
    ///     Rotate the given vector <paramref name="f" /> going out of the XY plane
    ///     and towards the reader/observer counter-clockwise by
    ///     <paramref name="rotateDegreesCcwAngle" />
    ///     in the X-Y plane (2d rotation).
    ///     Quirk: Due to the way TelnoRen operates the torque vectors appear to be directed
    ///     clockwise on screen-if-they were clockwise by this method.
    /// </summary>
    /// <param name="f"></param>
    /// <param name="rotateDegreesCcwAngle"></param>
    /// <returns></returns>
    /// <exception cref="NotImplementedException"></exception>
    public static ForceSample Rotate( [NotNull] this ForceSample f, Angle rotateDegreesCcwAngle ) {
        ArgumentNullException.ThrowIfNull( f );

        double degrees = MathUtils.ModuloPos( rotateDegreesCcwAngle.Degrees, 360 );

        if( degrees == 0 ) {
            return f;
        }

        Force Fx, Fy, Fz;
        Torque Mx, My, Mz;

        // Forces and moments follow the same permutation, and Fz, Mz and Time are carried over
        // unchanged.
        switch( degrees ) {
            case 90:
                Fx = f.Fy;
                Fy = -f.Fx;
                Fz = f.Fz;

                Mx = f.My;
                My = -f.Mx;
                Mz = f.Mz;

                break;
            case 180:
                Fx = -f.Fx;
                Fy = -f.Fy;
                Fz = f.Fz;

                Mx = -f.Mx;
                My = -f.My;
                Mz = f.Mz;

                break;
            case 270:
                Fx = -f.Fy;
                Fy = f.Fx;
                Fz = f.Fz;

                Mx = -f.My;
                My = f.Mx;
                Mz = f.Mz;

                break;
            default:
                throw new NotImplementedException();
        }

        return new ForceSample(
            Fx, Fy, Fz, Mx, My, Mz, f.Time
        );
    }

    /// <summary>
    ///     Rotate the 2d vector <paramref name="v" /> counter-clock-wise by
    ///     <paramref name="rotateDegreesCcw" /> in multiples of 90 degrees.
    /// </summary>
    /// <param name="v"></param>
    /// <param name="rotateDegreesCcw"></param>
    /// <returns></returns>
    /// <exception cref="NotImplementedException"></exception>
    public static Length2d Rotate( this Length2d v, Angle rotateDegreesCcw ) {
        double degrees = MathUtils.ModuloPos( rotateDegreesCcw.Degrees, 360 );

        if( degrees == 0 ) {
            return v;
        }

        // Degrees is already in the range 0 to 360, so the extra modulo does not change which case
        // is taken.
        switch( degrees % 360 ) {
            case 90:
                return new Length2d( v.Y, -v.X );
            case 180:
                return new Length2d( -v.X, -v.Y );
            case 270:
                return new Length2d( -v.Y, v.X );
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Both values are copied before either is assigned, so no value is lost.
    /// </summary>
    private static void Swap<T>( ref T lhs, ref T rhs ) {
        T previousRhs = rhs;
        T previousLhs = lhs;

        lhs = previousRhs;
        rhs = previousLhs;
    }

    /// <summary>
    ///     Forces are transformed into the TelnoRen coordinate system
    ///     from the Torbetro signal-orientation.
    /// </summary>
    public static Xyz<Force> TransformCoordinateSystemFromTorbetroToTelnoRen( this Xyz<Force> f ) {
        Force fX = f.X;
        Force fY = f.Y;

        // Swap and then negate the new X: (x, y) becomes (-y, x), so (3, 4) maps to (-4, 3). Z is
        // untouched.
        Swap( ref fX, ref fY );

        fX *= -1;

        return new Xyz<Force>( fX, fY, f.Z );
    }

    /// <summary>
    ///     Torques are transformed into the TelnoRen coordinate system
    ///     from the Torbetro signal-orientation.
    /// </summary>
    public static Xyz<Torque> TransformCoordinateSystemFromTorbetroToTelnoRen( this Xyz<Torque> f ) {
        Torque mX = f.X;
        Torque mY = f.Y;

        Swap( ref mX, ref mY );

        mX *= -1;

        return new Xyz<Torque>( mX, mY, f.Z );
    }

    /// <summary>
    ///     Transform CoP position from
    ///     signal-orientation coordinates to body-position coordinates.
    ///     X: positive to the right.
    ///     Y: positive towards toe
    ///     Signal-orientation:
    ///     X: positive to the left
    ///     Y: positive towards toe
    /// </summary>
    /// <param name="cop"></param>
    /// <returns></returns>
    public static Length2d TransformCoordinateSystemFromTorbetroToTelnoRen( this Length2d cop ) =>
        /*
 * Wrote the active rotations as matrices in C# form:
 *  new Matrix3x3(
 *     0,-1,0,
 *     1,0,0,
 *     0,0,1
 *     )
 *
 *  And the vector
 *
 *  new Vector3(
 *      cop.X,cop.Y,0
 *      )
 *
 *  Then multiplied by 
 *      Vector3.Transform(a, b)
 *  And ignored the lowest (third) line, which is zero since it is a 2d:
 *
 */
        new(-cop.Y, cop.X);

    /// <summary>
    ///     Forces and moments are transformed into the TelnoRen coordinate system
    ///     from the Torbetro signal-orientation (v0/v1 compat).
    ///     Forces and torques (Mx and My) are both rotated 90 degrees counter-clockwise
    ///     in the X-Y plane. Since Mz is independent of rotation about Z, it is OK.
    ///     Arguments are expected passed by reference (out/ref as needed).
    /// </summary>
    public static void TransformCoordinateSystemFromTorbetroToTelnoRen( ref Force fX,
        ref Force fY,
        ref Torque mX,
        ref Torque mY ) {
        // Forces and moments get the same swap-then-negate map. Changing one without the other
        // would make the CoP inconsistent with the forces.
        Swap( ref fX, ref fY );

        fX *= -1;

        Swap( ref mX, ref mY );

        mX *= -1;
    }

    /// <summary>
    ///     Transform CoP position from
    ///     body-position coordinates to signal-orientation coordinates.
    ///             X: positive to the right.
    ///             Y: positive towards toe
    ///             Signal-orientation:
    ///             X: positive to the left
    ///             Y: positive towards toe
    /// </summary>
    /// <param name="cop"></param>
    /// <returns></returns>
    public static Length2d TransformCoordinateSystemFromTelnoRenToTorbetro( this Length2d cop ) => new(cop.Y, -cop.X);

    /// <summary>
    ///     Transform Forces from
    ///     body-position coordinates to signal-orientation coordinates.
    ///     All arguments are expected passed by reference.
    /// </summary>
    public static void TransformCoordinateSystemFromTelnoRenToTorbetro( ref Force fX,
        ref Force fY,
        ref Torque mX,
        ref Torque mY ) {
        // The negation comes before the swap here, which makes this the inverse of the forward
        // map: (-4, 3) becomes (4, 3) and then (3, 4). Swapping first would give (-3, -4) instead.
        fX *= -1;

        Swap( ref fX, ref fY );

        mX *= -1;

        Swap( ref mX, ref mY );
    }

    /// <summary>
    ///     Loads the data, with TelnoRen coordinate system.
    /// </summary>
    /// <param name="forceData"></param>
    /// <param name="toDataVersion"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static ForceData ConvertSamples( [NotNull] ForceData forceData, ForcePlateDataVersion toDataVersion ) {
        ArgumentNullException.ThrowIfNull( forceData );

        ForcePlateDataVersion fromDataVersion = forceData.Version;

        // If the versions already match, the same instance is returned and no copy is made.
        if( fromDataVersion == toDataVersion ) {
            return forceData;
        }

        IEnumerable<RawForceSample> result =
            ConvertSamples( forceData.GetFrames(), fromDataVersion, toDataVersion );

        // The rotation angle is carried over unchanged. The converted frames are not rotated;
        // rotation still happens when samples are read.
        return new ForceData(
            toDataVersion, forceData.ForcePlateType, forceData.RotationCcw,
            result
            );
    }

    public static IEnumerable<RawForceSample> ConvertSamples( [NotNull] IReadOnlyList<RawForceSample> forceSamples,
        ForcePlateDataVersion fromDataVersion, ForcePlateDataVersion toDataVersion ) {
        ArgumentNullException.ThrowIfNull( forceSamples );

        RawForceSample[] result = new RawForceSample[forceSamples.Count];

        for( int i = 0; i < forceSamples.Count; i++ ) {
            result[i] = ConvertSample( forceSamples[i], fromDataVersion, toDataVersion );
        }

        return result;
    }

    public static RawForceSample ConvertSample( [NotNull] RawForceSample rawForceSample, ForcePlateDataVersion fromDataVersion,
        ForcePlateDataVersion toDataVersion ) {
        switch( fromDataVersion ) {
            // Only V0 or V1 to V2 is supported. Any other pair, including V2 to V1, throws with
            // both versions attached.
            case ForcePlateDataVersion.V0 when toDataVersion == ForcePlateDataVersion.V2:
            case ForcePlateDataVersion.V1 when toDataVersion == ForcePlateDataVersion.V2:
                // The conversion goes through ForceSample, so the units become newtons and the
                // axes are remapped to TelnoRen and then back to the V2 raw orientation.
                ForceSample forceSample = GetForceSampleFromRawForceV1OrV0( rawForceSample, fromDataVersion );

                return ForceSampleToRawForceSampleV2( forceSample );
            default:
                throw new NotSupportedException().AddData( fromDataVersion, nameof( fromDataVersion ) )
                    .AddData( toDataVersion, nameof( toDataVersion ) );
        }
    }

    /// <summary>
    ///     Helper method that uses force &amp; CoP to calculate the corresponding moments
    /// </summary>
    /// <param name="Fx"></param>
    /// <param name="Fy"></param>
    /// <param name="Fz"></param>
    /// <param name="cop">CoP in units y = toward toe</param>
    /// <param name="Mx"></param>
    /// <param name="My"></param>
    public static void CalculateMomentsFromForcesAndCop(
        Force Fx, Force Fy, Force Fz, Length2d cop,
        out Torque Mx, out Torque My ) {
        // The height offset is fixed at zero here, so the moments reduce to CoP times Fz. For
        // example, cop.Y = 0.1 m and Fz = 700 N give Mx = 70 N·m.
        Length z = UnitsNet.Length.Zero;

        Mx = cop.Y * Fz + z * Fy;
        My = -cop.X * Fz - z * Fx;

        return;
    }

    /// <summary>
    ///     Decides whether the pressure-based CoP calculation is reliable for a single sample,
    ///     based on the vertical (Fz) magnitude. Samples below the 50 N threshold
    ///     produce spurious CoP because both sagittal-plane gain ratios amplify the timing noise
    ///     on Fx or Fy relative to Fz (tangens = |Fx/Fz| and tangens = |Fy/Fz|).
    ///     See _all_samples/RESULTS.md.
    /// </summary>
    /// <param name="forceSamples">Synchronized force samples for all plates on one side.</param>
    public static bool IsSampleValidForCoPAllPlatesSum( SynchronizedForceSamples forceSamples ) =>
        IsSampleValidForCoP( forceSamples.Sum( v => v.Force.Fz ) );

    /// <summary>
    /// This uses the same magnitude rule as IsForceReliable, so both entry points gate identically.
    /// </summary>
    public static bool IsSampleValidForCoP( ForceSample forceSample ) => IsSampleValidForCoP( forceSample.Fz );

    /// <summary>
    ///     Single source of truth for the CoP Fz-validity rule.
    ///     Uses <c>Math.Abs(Fz.Newtons) &gt;= 50</c> so that forward swings where AMTI reports Fz negative are
    ///     included.
    /// </summary>
    /// <param name="fz">Vertical force on a single plate; sign-agnostic.</param>
    private static bool IsSampleValidForCoP( Force fz ) => Math.Abs( fz.Newtons ) >= MinimumVerticalForceThreshold;
}
