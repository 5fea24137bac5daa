/*
 * Derives golf swing phases and swing facts for a take, but only while the take's activity is
 * GolfSwing or HGVT. One activity flag gates both output streams. Phases rebuilds a
 * GolfSwingPhases from every bookmark list. Facts combines the center-of-pressure view, those
 * phases and the flag. It then passes the phase intervals, the pressure view and the take's force
 * layouts to GolfSwingFactsFactory. Facts is shared and replays its latest value, but Phases is
 * not shared, so each subscriber to Phases subscribes to the bookmarks again.
 */
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Analysis.DataViews;

namespace TelnoRen.Model.Analysis;

public sealed class GolfSwingAnalysis : IGolfSwingAnalysis
{
    private bool _isDisposed;
    private readonly IObservable<Optional<GolfSwingFacts>> _swingFacts;


    public GolfSwingAnalysis(ITakeDataView dataView,
                             IBookmarksModel bookmarksModel,
                             ICenterOfPressureAnalysis centerOfPressure)
    {
        ArgumentNullException.ThrowIfNull(dataView);
        ArgumentNullException.ThrowIfNull(bookmarksModel);
        ArgumentNullException.ThrowIfNull(centerOfPressure);

        // Detect golf activity support
        var activity = dataView.Activity.Select(activity => activity == ActivityEnum.GolfSwing ||
                                                            activity == ActivityEnum.HGVT);

        HasData = activity;

        // While the activity is unsupported, nothing is emitted at all, so subscribers keep their
        // last phases rather than receiving an empty value.
        Phases = bookmarksModel
            .Bookmarks
            .CombineLatest(activity, (bookmarks, activitySupported) => new { bookmarks, activitySupported })
            .Where(res => res.activitySupported)
            .Select(res => new GolfSwingPhases(res.bookmarks));

        // Convert keeps None when there is no center-of-pressure view, so facts are computed only
        // when a pressure view is present.
        _swingFacts = centerOfPressure
            .CenterOfPressure
            .CombineLatest(
                Phases,
                activity,
                (copViewOpt, phases, activitySupported) => new { copViewOpt, phases, activitySupported })
            .Where(res => res.activitySupported) // Protocol not supported by activity
            .Select(res => res
                       .copViewOpt
                       .Convert(copView => GolfSwingFactsFactory.GetFacts(res.phases.Intervals,
                                                                          copView,
                                                                          dataView.ForceWithLayout)))
            .Replay(1)
            .RefCount();
    }


    /// <summary>
    /// Swing facts, an object with all known phases, intervals, timings, and other facts
    /// about the center of pressure and golf swing
    /// </summary>
    public IObservable<Optional<GolfSwingFacts>> Facts => _swingFacts;


    public IObservable<GolfSwingPhases> Phases { get; }


    public IObservable<bool> HasData { get; }


    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
        // Disposing only marks the instance; it releases no subscriptions, and later calls return
        // early.
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
