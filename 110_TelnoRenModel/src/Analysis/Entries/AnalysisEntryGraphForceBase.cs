/*
 * Fills a shared list of force graph entries and derives list-wide availability and busy flags
 * from it. The constructor first adds an entry for the combined force plate view, marked as the
 * default selection. It then adds one entry per individual view, all wired to the same delegates
 * and input streams. HasData and IsBusy are computed from the live list, so entries added later
 * through AddGraph also count.
 */
using System.Reactive.Linq;
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Utilities;
namespace TelnoRen.Model.Analysis.Entries;

public abstract class AnalysisEntryGraphForceBase
    : AnalysisEntryGraphBase
{
    protected AnalysisEntryGraphForceBase(
        IReadOnlyCollection<IForcePlateView> forcePlateViews,
        ICombinedForcePlateView? combinedForcePlateView,
        TryCreateValue tryCreateValue,
        TryGetGraphParams tryGetGraphParams,
        bool supportsTwoPlots,
        IObservable<SportEnum> sportObs,
        IObservable<ActivityEnum> activityObs,
        IPersonWeightAnalysis personWeightObs,
        IBookmarksModel bookmarksModel,
        ISchedulers schedulers)
    {
        _graphs.Edit(l =>
        {
            if (combinedForcePlateView != null)
            {
                _graphs
                    .Add(new AnalysisEntryGraphEntryForce(
                        name: combinedForcePlateView
                            .LayoutName,
                        fpView: combinedForcePlateView,

                        tryCreateValue: tryCreateValue,
                        tryGetGraphParams: tryGetGraphParams,
                        supportsTwoPlots: supportsTwoPlots,
                        sportObs: sportObs,
                        activityObs: activityObs,
                        personWeightObs: personWeightObs,
                        bookmarksModel: bookmarksModel,
                        schedulers,
                        isDefaultSelection: true));
            }

            // Views without a layout name get an empty name instead of null.
            foreach (IForcePlateView fpView in forcePlateViews)
            {
                string name = fpView
                        .GetForceplateLayoutName()
                    ?? "";

                l.Add(new AnalysisEntryGraphEntryForce(
                    name: name,
                    fpView: fpView,

                    tryCreateValue: tryCreateValue,
                    tryGetGraphParams: tryGetGraphParams,
                    supportsTwoPlots: supportsTwoPlots,
                    sportObs: sportObs,
                    activityObs: activityObs,
                    personWeightObs: personWeightObs,
                    bookmarksModel: bookmarksModel,
                    schedulers));
            }
        });

        // This emits true whenever the list holds at least one entry, and false when the count
        // drops to 0.
        HasData = _graphs.CountChanged
            .Select(v => v > 0);

        // Each entry contributes its own IsBusy stream. The combined value is true while any of
        // them last reported true, and the latest result is replayed to new subscribers.
        IsBusy = _graphs
            .Connect()
            .Transform(v =>
                v.IsBusy)
            .ToCollection()
            .SelectCombinedOnObservable(x => x.Any(b => b))
            .Replay(bufferSize: 1)
            .RefCount();
    }

    protected void AddGraph(
        IAnalysisEntryGraphEntry graph)
        => _graphs
            .Add(graph);

    #region IDisposable Support

    private bool _isDisposed;

    public override void Dispose()
    {
        // Repeated calls return here, so the list is not disposed twice.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _graphs.Dispose();
        }
        finally
        {
            // The finally block runs the base disposal and sets the flag even if disposing the
            // list throws.
            base.Dispose();
            _isDisposed = true;
        }
    }

    #endregion IDisposable Support

    /// <summary>
    /// Field initializers run before the constructor body, so the list already exists when the
    /// constructor fills it, even though it is declared down here.
    /// </summary>
    private readonly SourceList<IAnalysisEntryGraphEntry> _graphs = new();

    public override IObservableList<IAnalysisEntryGraphEntry> Graphs => _graphs;

    public override IObservable<bool> HasData { get; }

    public override IObservable<bool> IsBusy { get; }
}
