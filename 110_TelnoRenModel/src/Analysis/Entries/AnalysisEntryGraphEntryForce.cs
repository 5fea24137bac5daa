/*
 * Builds a graph entry for one force plate view by chaining two reactive pipelines. Sport,
 * activity and person weight are combined, throttled and passed to the supplied delegate to
 * produce graph parameters. Statistics are then taken from those parameters and combined again
 * with sport, activity, bookmarks and weight, and the second delegate turns them into graph
 * values. Both results are replayed to late subscribers and shared while anyone is subscribed.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Utilities;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntryGraphEntryForce : IAnalysisEntryGraphEntry
{
    /// <summary>
    /// The last SelectWithBusyState call in the constructor sets this field, so IsBusy follows the
    /// value pipeline.
    /// </summary>
    private readonly IObservable<bool> _isBusyObs;

    public AnalysisEntryGraphEntryForce(
        string name,
        IForcePlateViewBase fpView,
        TryCreateValue tryCreateValue,
        TryGetGraphParams tryGetGraphParams,
        bool supportsTwoPlots,
        IObservable<SportEnum> sportObs,
        IObservable<ActivityEnum> activityObs,
        IPersonWeightAnalysis personWeightObs,
        IBookmarksModel bookmarksModel,
        ISchedulers schedulers,
        bool isDefaultSelection = false)
    {
        ArgumentNullException.ThrowIfNull(name);

        Bookmarks = bookmarksModel.Bookmarks;

        // DistinctUntilChanged compares the anonymous object by its three fields. A throttled
        // emission that repeats the previous sport, activity and weight therefore does not run
        // tryGetGraphParams again.
        GraphParams = sportObs.CombineLatest(
                activityObs,
                personWeightObs.PersonWeight,
                (sport, activity, personWeight) => new { sport, activity, personWeight })
            .ObserveLatestOn(
                AnalysisEntryBase.CombineDataThrottle,
                schedulers.Default)
            .DistinctUntilChanged()
            .SelectWithBusyState(
                x =>
                    tryGetGraphParams(
                        forcePlateView: fpView,
                        sport: x.sport,
                        activity: x.activity,
                        personWeight: x.personWeight),
                out _isBusyObs)
            .Replay(bufferSize: 1)
            .RefCount();

        // Statistics come only from the percentage values of the first parameter set.
        IObservable<Optional<GraphStats>> graphStatsObsPercentage = GraphParams
            .SelectOpt(
                x =>
                    GraphStats.Create(
                        x[0].Percentage.RawValues));

        // Observable.Return emits a single None and completes, and CombineLatest keeps that last
        // value. The value pipeline still fires when only one plot is supported.
        IObservable<Optional<GraphStats>> graphStatsObsAbsolute =
            supportsTwoPlots
                ? GraphParams
                    .SelectOpt(
                        x =>
                            GraphStats.Create(
                                x[0].Absolute?.RawValues))
                : Observable.Return<Optional<GraphStats>>(Optional<GraphStats>.None);

        // CombineLatest waits until all six streams have produced a value, then runs again on any
        // change. None statistics and an absent weight reach tryCreateValue as their default
        // values.
        GraphValues = graphStatsObsPercentage
            .CombineLatest(
                graphStatsObsAbsolute,
                sportObs,
                activityObs,
                bookmarksModel.Bookmarks,
                personWeightObs.PersonWeight,
                (
                    graphPercentageStats,
                    graphAbsoluteStats,
                    sport,
                    activity,
                    bookmarks,
                    personWeight) =>
                    new
                    {
                        graphPercentageStats,
                        graphAbsoluteStats,
                        sport,
                        activity,
                        bookmarks,
                        personWeight
                    })
            .ObserveLatestOn(AnalysisEntryBase.CombineDataThrottle, schedulers.Default)
            .SelectWithBusyState(
                x =>
                    tryCreateValue(
                        x.sport,
                        x.activity,
                        x.graphPercentageStats.ValueOrDefault(),
                        x.graphAbsoluteStats.ValueOrDefault(),
                        x.bookmarks,
                        x.personWeight.ValueOrDefault()),
                out _isBusyObs)
            .Replay(bufferSize: 1)
            .RefCount();

        Name = name;
        SupportsTwoPlots = supportsTwoPlots;
        IsDefaultSelection = isDefaultSelection;
    }

    public IObservable<Optional<GraphParams[]>> GraphParams { get; }
    public IObservable<Optional<GraphValues[]>> GraphValues { get; }
    public IObservable<BookmarkList> Bookmarks { get; }

    /// <summary>
    /// This reports only the value pipeline, because the second out assignment replaced the busy
    /// stream of the parameter pipeline.
    /// </summary>
    public IObservable<bool> IsBusy => _isBusyObs;
    public string Name { get; }
    public bool SupportsTwoPlots { get; }
    public bool IsDefaultSelection { get; }
}
