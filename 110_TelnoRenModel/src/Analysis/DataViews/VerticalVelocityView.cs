using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Utils;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using UnitsNet;

namespace TelnoRen.Model.Analysis.DataViews;

public sealed class VerticalVelocityView : IVerticalVelocityView
{
    /// <summary>
    /// Lower bound on the standstill force that is accepted as a person's weight.
    /// </summary>
    private static readonly Force MinPersonWeight = Force.FromKilogramsForce( 40 );

    public VerticalVelocityView( List<TimeSample<Speed>> samples )
    {
        Samples = samples ?? throw new ArgumentNullException(nameof(samples));
    }

    public List<TimeSample<Speed>> Samples { get; }

    public static IVerticalVelocityView? GetVerticalVelocityViewForJumpOffMotion( IForcePlateView? forceData, BookmarkList bookmarks )
    {
        if ( forceData is null )
            return null;

        var standStill = SkiJumpProtocolAnalysis.GetStandStillSamples(forceData.Data, bookmarks);
        // No standstill window means there is no baseline weight, so no view is built.
        if ( standStill == null )
            return null;

        double totalNewtons = 0;
        for ( int i = 0; i < standStill.Length; i++ )
            totalNewtons += standStill[i].Fz.Newtons;
        // The force is averaged over the standstill samples only. It is later used both as the
        // body weight and as the zero line for net force.
        var avgStandStillForce = Force.FromNewtons( totalNewtons / standStill.Length );

        var forceDataInRun = GetTrimmedSamplesForActivity(bookmarks, forceData.Data);
        return TryCreate(forceDataInRun!, avgStandStillForce);
    }

    public static IReadOnlyList<ForceSample>? GetTrimmedSamplesForActivity( BookmarkList bookmarks, IReadOnlyList<ForceSample>? forceData )
    {
        var bookmark = bookmarks.TryGetBookmarkFromTypeID( Interfaces.Analysis.Bookmarks.BookmarkPresets.SkiJump.SkiJump3PointsPreset.StandstillBeforeJump.TypeID );
        // Without the standstill bookmark there is no start time, so null is returned.
        if( bookmark == null )
        {
            Log.Analysis.Warn( $"One or more of the bookmarks cannot be retrieved, can not create vertical velocity analysis" );
            return null;
        }

        /* Start analysis from standstill, so we remove all data up before this point */
        var start = bookmark.Time;
        var forceDataInRun = new List<ForceSample>();
        for ( int i = 0; i < forceData!.Count; i++ )
        {
            // The comparison is strict, so a sample stamped exactly at the bookmark time is
            // excluded. Input order is preserved.
            if ( forceData[i].Time > start )
                forceDataInRun.Add( forceData[i] );
        }
        return forceDataInRun;
    }

    /// <summary>
    /// Calculates the vertical velocity of a subject using force sample data.
    /// The force measured (Fz) is assumed to be the normal (vertical) force exerted by the subject on the platform, 
    /// and the average standstill force must be provided by the user.
    /// 
    /// Calculation steps:
    /// 1. For each sample, computes the net vertical force: netForce = avgStandStillForce - Fz.
    /// 2. Converts net force to acceleration using: acceleration = netForce / personWeight. Since Force is in mass units the acceleration will be directly given in m/s^2.
    /// 3. Interpolates the acceleration and integrates the interpolation to get the velocity at each sample time.
    /// 
    /// The input samples should be strictly increasing in time.
    /// 
    /// Note: We are taking the negative
    /// Negative acceleration means that the subject is moving downwards
    /// Positive acceleration means the subject is moving upwards.
    /// </summary>
    /// <param name="forceData">List of force samples with time and vertical force (Fz).</param>
    /// <param name="avgStandStillForce">The average normal force exerted by the subject when standing still on the platform.</param>
    /// <returns>A VerticalVelocityView containing calculated vertical velocity samples, or null if it can not be created.</returns>
    public static VerticalVelocityView? TryCreate( IReadOnlyList<ForceSample> forceData, Force avgStandStillForce, Interfaces.Analysis.InterpolationMethod interpolation = InterpolationMethod.CubicSplineRobust )
    {
        // An empty sample list returns null before any arrays are sized.
        if ( forceData is null || forceData.Count == 0 )
            return null;
        // Standstill forces below 40 kgf are rejected before personWeight is used as a divisor.
        // This guards against a division by a near-zero weight.
        if ( avgStandStillForce < MinPersonWeight )
        {
            Log.VM.Info( FormattableStringFactory.Create( "Too low person weight. Needed at least {0}, but was {1}.", MinPersonWeight, avgStandStillForce ) );
            return null;
        }

        int n = forceData.Count;

        // The kilograms-force figure is numerically the same as body mass in kg, so dividing
        // newtons by it gives m/s². For a 70 kgf athlete, -100 N becomes about -1.43 m/s².
        var personWeight = avgStandStillForce.KilogramsForce;
        var standStillNewtons = avgStandStillForce.Newtons;

        double[] times = new double[n];
        double[] acceleration = new double[n];
        for ( int i = 0; i < n; i++ )
        {
            var s = forceData[i];
            times[i] = s.Time.TotalSeconds;
            // Net force is standstill minus measured Fz, so any push above body weight gives a
            // negative value. For example, with 686.5 N standstill and Fz 786.5 N, netForce is
            // -100 N.
            double netForce = standStillNewtons - s.Fz.Newtons;
            // acc (m/s^2) = NetForce (N) / mass (kgF)
            acceleration[i] = netForce / personWeight;
        }

        // The interpolation needs the times to be strictly increasing. That order comes straight
        // from the order of forceData.
        var function = AnalysisTools.Interpolate(interpolation, times, acceleration);
        var velocities = new double[n];
        for ( int i = 0; i < n; i++ )
            velocities[i] = function.Integrate(times[i]);

        // Find the earliest minimum of the velocity. This is the last point we are interested in ->
        // impulse. Afterwards it is flight. We remove all values after that to avoid interpolation
        // issues with the flight.
        int minIndex = 0;
        double minVelocity = velocities[0];
        for ( int i = 1; i < n; i++ )
        {
            double velValue = velocities[i];
            // The comparison is strict, so a later value equal to the current minimum does not
            // move minIndex. The earliest minimum is kept.
            if ( velValue < minVelocity )
            {
                minVelocity = velValue;
                minIndex = i;
            }
        }

        // Only velocities up to minIndex are kept. Samples after that are dropped.
        var returnValue = new List<TimeSample<Speed>>(minIndex + 1);
        // The bound is inclusive, so the sample at minIndex is returned. At least one sample is
        // always returned.
        for ( int i = 0; i <= minIndex; i++ )
        {
            returnValue.Add(new TimeSample<Speed>(times[i].s(), Speed.FromMetersPerSecond(velocities[i])));
        }

        return new VerticalVelocityView(returnValue);
    }
}
