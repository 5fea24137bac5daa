/*
 * Publishes a vertical velocity view that is rebuilt whenever the bookmarks or the sport change.
 * Each combined pair goes through TryCreateVerticalVelocityView, which logs a failure and yields
 * None. The outer Catch handles errors from the source streams themselves by emitting a single
 * None and ending. Replay(1).RefCount() shares one subscription among all subscribers and gives
 * late subscribers the latest value.
 */
using System;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Analysis;

internal sealed class VerticalVelocityAnalysis : IVerticalVelocityAnalysis
{
    private bool _isDisposed;

    public VerticalVelocityAnalysis(IBookmarksModel bookmarks, ITakeDataView dataView)
    {
        ArgumentNullException.ThrowIfNull(bookmarks);
        ArgumentNullException.ThrowIfNull(dataView);

        // CombineLatest emits nothing until both Bookmarks and Sport have produced a value.
        VerticalVelocityView = bookmarks.Bookmarks
            .CombineLatest(dataView.Sport, (b, sport) => TryCreateVerticalVelocityView(dataView, b, sport))
            .Catch<Optional<IVerticalVelocityView>, Exception>(e =>
            {
                Log.Model.Warn(e, "Failed to create VerticalVelocityView");
                return Observable.Return(Optional<IVerticalVelocityView>.None);
            })
            .Replay(1)
            .RefCount();
    }

    public IObservable<Optional<IVerticalVelocityView>> VerticalVelocityView { get; }

    /// <summary>
    /// The instance holds no resources of its own, and the flag only makes repeat calls return at
    /// once.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private static Optional<IVerticalVelocityView> TryCreateVerticalVelocityView(ITakeDataView dataView, BookmarkList bookmarks, SportEnum sport)
    {
        try
        {
            return CreateVerticalVelocityView(dataView, bookmarks, sport);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Failed to create VerticalVelocityView");
            return Optional<IVerticalVelocityView>.None;
        }
    }

    private static Optional<IVerticalVelocityView> CreateVerticalVelocityView(ITakeDataView dataView, BookmarkList bookmarks, SportEnum sport)
    {
        ArgumentNullException.ThrowIfNull(dataView);
        // Only the jump-off sports get a view, and only when there is exactly one
        // force-with-layout entry; every other case yields None rather than an error.
        if (sport == SportEnum.JumpOff || sport == SportEnum.BirdwatchingJumpOff)
        {
            if (dataView.ForceWithLayout.Count != 1)
            {
                return Optional<IVerticalVelocityView>.None;
            }
            return Optional<IVerticalVelocityView>.Create(DataViews.VerticalVelocityView.GetVerticalVelocityViewForJumpOffMotion(dataView.ForceWithLayout[0], bookmarks));
        }
        return Optional<IVerticalVelocityView>.None;
    }
}
