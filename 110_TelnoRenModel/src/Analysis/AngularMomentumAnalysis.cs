/*
 * Builds a shared stream of angular momentum views for a take, and yields a view only when the
 * take's sport is ski jump or ski jump takeoff. The constructor combines bookmarks, sport and
 * initial center of mass into one stream, and each combination is handed to CreateAngularMomentum,
 * which picks the force source. Exceptions are logged and replaced by an empty result. The latest
 * value is replayed to each new subscriber while at least one subscription is active.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;

namespace TelnoRen.Model.Analysis;

public sealed class AngularMomentumAnalysis : IAngularMomentumAnalysis
{
    private bool _isDisposed;


    public AngularMomentumAnalysis(ITakeDataView dataView,
                                   IBookmarksModel bookmarks,
                                   IInitialCenterOffMassAnalysis initialCenterOffMassAnalysis)
    {
        ArgumentNullException.ThrowIfNull(dataView);
        ArgumentNullException.ThrowIfNull(bookmarks);
        ArgumentNullException.ThrowIfNull(initialCenterOffMassAnalysis);

        // Nothing is emitted until all three sources have produced a value; after that, any change
        // to one of them rebuilds the view from the latest values of all three.
        AngularMomentum = bookmarks.Bookmarks.CombineLatest(dataView.Sport, initialCenterOffMassAnalysis.InitialCenterOfMass, (b, sport, initialCom) =>
        {
            return CreateAngularMomentum(dataView, sport, b, initialCom);
        }).Catch((Exception e) =>
        {
            // After an error the stream ends with a single None, so later changes to bookmarks or
            // sport produce nothing more.
            Log.Model.Warn(e, "Failed to create SkiJump angular momenum");
            return Observable.Return(Optional<AngularMomentumView>.None);
        }).Replay(1).RefCount();
    }


    private static Optional<AngularMomentumView> CreateAngularMomentum(ITakeDataView dataView,
                                                                    SportEnum sport,
                                                                    BookmarkList bookmarks,
                                                                    Interfaces.Types.Length3 initialCom)
    {
        if (sport == SportEnum.SkiJump ||
            sport == SportEnum.SkiJumpTakeoff)
        {
            // A combined force, when present, takes priority over the individual plates.
            if (dataView.CombinedForce != null)
            {
                return SkiJumpProtocolAnalysis.Create(dataView.CombinedForce, initialCom, bookmarks);
            }

            if (dataView.ForceWithLayout.Count == 0)
            {
                return null;
            }

            // Without a combined force, only the first plate's force is used, even when there are
            // several.
            return SkiJumpProtocolAnalysis.Create(dataView.ForceWithLayout[0], initialCom, bookmarks);
        }

        return null;
    }


    public IObservable<Optional<AngularMomentumView>> AngularMomentum { get; }


    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
        // Disposing only sets this flag; repeated calls return early and nothing is unsubscribed.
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
