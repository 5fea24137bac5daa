/*
 * Turns each result from the Torbetro KCS analysis stream into a set of timed bookmarks for one
 * activity. Each incoming result is processed on the default scheduler by RunAnalysis. RunAnalysis
 * looks up the activity in a static table that maps each bookmark to the metric supplying its
 * time, then reads those metrics from the result. A bookmark set is emitted only when every metric
 * in the activity's row yields a value; otherwise the stream carries None. The stream is shared,
 * and it replays its latest value to new subscribers.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Maybe;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Torbetro;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Baseball;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Fitness;
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Analysis.Bookmarks;

/// <summary>
/// Analysis for bookmarks in data during live
/// </summary>
internal sealed class BookmarksAnalysisKCS : IBookmarksAnalysis
{
    /// <summary>
    /// Fixed at construction; it picks the row of ActivityToBookmarkMetrics that is used for every
    /// result.
    /// </summary>
    private readonly ActivityEnum _activity;
    public IObservable<Optional<IReadOnlyCollection<AnalysedBookmark>>> AnalyzedBookmarks { get; }
    public BookmarksAnalysisKCS(ActivityEnum activity, ITorbetroKcsAnalysis torbetroKcsAnalysis, ISchedulers schedulers)
    {
        _activity = activity;
        // ObserveOn moves RunAnalysis off the producer's thread. Replay(1).RefCount subscribes
        // upstream once, when the first subscriber arrives, and shares that subscription. It hands
        // late subscribers the most recent bookmark set and disconnects when the last subscriber
        // leaves.
        AnalyzedBookmarks = torbetroKcsAnalysis.AnalysisResults
            .ObserveOn(schedulers.Default)
            .Select(RunAnalysis)
            .Replay(1)
            .RefCount();
    }

    /// <summary>
    /// Returns either a full bookmark set or None, never a partial set. For example, SquatJump
    /// needs three metrics; if FlightDuration is missing, the Propulsion value already found is
    /// dropped and None is returned.
    /// </summary>
    private Optional<IReadOnlyCollection<AnalysedBookmark>> RunAnalysis(IAnalysisResults analysisResults)
    {
        // An empty result yields None without logging anything.
        if (!analysisResults.HasResults())
        {
            return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
        }

        // Any activity without a row in the table also yields None.
        if (!ActivityToBookmarkMetrics.TryGetValue(_activity, out var bookmarksToMetrics))
        {
            // activity not supported
            return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
        }

        // Sized to the table row, because a successful run adds exactly one bookmark per entry.
        var resultBookmarks = new List<AnalysedBookmark>(bookmarksToMetrics.Count);
        foreach (var (bookmark, metric) in bookmarksToMetrics)
        {
            // Every metric, including those named as timestamps, is read as a UnitsNet Duration.
            var duration = analysisResults.GetResult<BaseStatistic, UnitsNet.Duration>(metric);
            // Select maps a present Duration to a TimeSpan; an absent value stays absent and is
            // caught by the check below.
            var timespan = duration.Select(dur => dur.ToTimeSpan());
            if (timespan.IsNone)
            {
                Log.Analysis.Info($"Failed to create analysed bookmarks, as KCS did not provide value for {metric}");
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }

            // Bookmarks are added in the enumeration order of the activity's table row.
            resultBookmarks.Add(new AnalysedBookmark(bookmark, timespan.Value));
        }

        // The list is implicitly wrapped as a present Optional.
        return resultBookmarks;
    }

    /// <summary>
    /// For each activity, maps every preset bookmark to the analysis metric that holds its time.
    /// One metric, such as StartTimestampForMovement, can serve several activities. Adding a row
    /// here is enough for RunAnalysis to produce bookmarks for that activity, as long as the result
    /// supplies every listed metric.
    /// </summary>
    private static readonly Dictionary<ActivityEnum, Dictionary<BookmarkInfo, AnalysisResultTypeEnum>>
        ActivityToBookmarkMetrics =
            new()
            {
                {
                    ActivityEnum.Baseball, new Dictionary<BookmarkInfo, AnalysisResultTypeEnum>
                    {
                        { BaseballBatting3PointsPreset.Load, AnalysisResultTypeEnum.LoadToSwingInitiation },
                        { BaseballBatting3PointsPreset.SwingInitiation, AnalysisResultTypeEnum.SwingInitiationToContact },
                        { BaseballBatting3PointsPreset.Contact, AnalysisResultTypeEnum.ContactToNextLoadStart },
                    }
                },
                {
                    ActivityEnum.CounterMovementJump, new Dictionary<BookmarkInfo, AnalysisResultTypeEnum>
                    {
                        { CounterMovementJump.Unweighting, AnalysisResultTypeEnum.UnweightingDurationForVerticalJump },
                        { CounterMovementJump.Braking, AnalysisResultTypeEnum.BrakingDurationForVerticalJump },
                        { CounterMovementJump.Propulsion, AnalysisResultTypeEnum.ConcentricDurationForVerticalJump },
                        { CounterMovementJump.Takeoff, AnalysisResultTypeEnum.FlightDuration },
                        { CounterMovementJump.Landing, AnalysisResultTypeEnum.LandingDuration },
                    }
                },
                {
                    ActivityEnum.SquatJump, new Dictionary<BookmarkInfo, AnalysisResultTypeEnum>
                    {
                        { SquatJump.Propulsion, AnalysisResultTypeEnum.ConcentricDurationForVerticalJump },
                        { SquatJump.Takeoff, AnalysisResultTypeEnum.FlightDuration },
                        { SquatJump.Landing, AnalysisResultTypeEnum.LandingDuration },
                    }
                },
                {
                    ActivityEnum.Imtp, new Dictionary<BookmarkInfo, AnalysisResultTypeEnum>
                    {
                        { IMTP.StartOfMovement, AnalysisResultTypeEnum.StartTimestampForMovement },
                        { IMTP.StartOfHold, AnalysisResultTypeEnum.EffectiveStartTimestampForHold },
                        { IMTP.PeakForce, AnalysisResultTypeEnum.PeakTimestampForLoad },
                        { IMTP.EndOfHold, AnalysisResultTypeEnum.EffectiveEndTimestampForHold },
                        { IMTP.EndOfMovement, AnalysisResultTypeEnum.EndTimestampForMovement },
                    }
                },
                {
                    ActivityEnum.DynamicBalance, new Dictionary<BookmarkInfo, AnalysisResultTypeEnum>
                    {
                        { DynamicBalance.StartOfMovement, AnalysisResultTypeEnum.StartTimestampForMovement },
                        { DynamicBalance.EndOfMovement, AnalysisResultTypeEnum.EndTimestampForMovement },
                    }
                },
                {
                    ActivityEnum.StaticBalance, new Dictionary<BookmarkInfo, AnalysisResultTypeEnum>
                    {
                        { StaticBalance.StartOfMovement, AnalysisResultTypeEnum.StartTimestampForMovement },
                        { StaticBalance.EndOfMovement, AnalysisResultTypeEnum.EndTimestampForMovement },
                    }
                },
                {
                    ActivityEnum.UpperBodyPlank, new Dictionary<BookmarkInfo, AnalysisResultTypeEnum>
                    {
                        { UpperBodyPlank.StartOfMovement, AnalysisResultTypeEnum.StartTimestampForMovement },
                        { UpperBodyPlank.EndOfMovement, AnalysisResultTypeEnum.EndTimestampForMovement },
                    }
                },
            };
}
