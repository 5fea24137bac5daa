/*
 * Keeps one take's bookmark list, either saved with the take or rebuilt, and publishes it as a
 * replayed observable. The constructor reloads the take when it starts and whenever an update for
 * this take arrives, and pairs it with the latest analysed bookmarks. Each pair goes through
 * GetOrCreateBookmarksForTake, and the result is written back only when it differs by type and
 * time from what is saved. The lookup and update methods read the current list from that
 * observable, and the update methods write their changes through the unit of work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.Bookmarks
{
    public sealed class BookmarksModel : IBookmarksModel
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly ITakeDataView _dataView;
        private readonly DisposableGroup _subs = new();
        private bool _isDisposed;
        private readonly int _takeId;
        private readonly IObservable<Interfaces.Analysis.Bookmarks.BookmarkList> _bookmarks;

        public BookmarksModel(int takeEntityId, ITakeDataView dataView, ISportBookmarkAnalysisFactory sportBookmarkAnalysisFactory, IUnitOfWork unitOfWork)
        {
            _takeId = takeEntityId;
            _unitOfWork = unitOfWork;
            _dataView = dataView ?? throw new ArgumentNullException(nameof(dataView));

            // Starts with the constructor's id, so the take loads once even before any update
            // event. Events for other takes are filtered out, and each accepted event makes a
            // fresh read-only load of this take with its video and data.
            INonBlockingObservable<Take?> takeEntity = Observable
                .FromEvent<Take>(h => _unitOfWork.UpdatedTake += h, h => _unitOfWork.UpdatedTake -= h)
                .SkipReentrantCalls()
                .Where(v => v.Id == takeEntityId)
                .DistinctUntilChanged()
                .Select(v => v.Id)
                .StartWith(takeEntityId)
                .Select(v => unitOfWork.DoReadOnly(c => c.GetTakeWithVideoAndData(v)))
                .CastToNonBlocking<Take?>();
            INonBlockingObservable<Optional<IReadOnlyCollection<AnalysedBookmark>>> analysedBookmarks = sportBookmarkAnalysisFactory.AnalysedBookmarks;
            // Each pair is handled in its own inner sequence, with the Catch attached to that
            // sequence. An invalid list ends only that inner sequence, and the outer stream keeps
            // running. Replay(1) with RefCount gives late subscribers the last list while anyone
            // is subscribed.
            _bookmarks = takeEntity
                .CombineLatest(
                    analysedBookmarks,
                    (takeEntity, analysisBasedBookmarks) => (takeEntity, analysisBasedBookmarks))
                .DistinctUntilChanged()
                .SelectMany(item => Observable.Return(item).Select(p => GetOrCreateBookmarksForTake(p.takeEntity, p.analysisBasedBookmarks))
                .Select(v =>
                {
                    // Throws InvalidOperationException when times do not rise with index, here or
                    // while the list is built; the Catch below logs it and drops only that list, so
                    // later changes are still published.
                    v.Item2.EnforceTimeOrderMatchesIndices();
                    // The result is written only when it differs from the saved list by type and
                    // time. When the saved list is kept as is, the comparison matches and nothing
                    // is written. A missing take also produces no write.
                    if (v.Item1 == null || v.Item1.Bookmarks.SequenceEqual(v.Item2, BookmarkTypeAndTimeComparer))
                    {
                        return new Interfaces.Analysis.Bookmarks.BookmarkList(v.Item1?.Bookmarks);
                    }

                    // This write is synchronous and uses the constructor's id. It happens inside
                    // the observable pipeline, so it runs once for each changed result.
                    _unitOfWork.Do(c => c.UpdateBookmarksForTake(takeEntityId, v.Item2));
                    return v.Item2;
                })
                .Catch(
                    (InvalidOperationException e) =>
                    {
                        Log.Model.Error(e, "Bookmarks indices have invalid time order");
                        return Observable.Empty<Interfaces.Analysis.Bookmarks.BookmarkList>();
                    }))
                .Replay(1)
                .RefCount();
        }

        /// <summary>
        /// A new replayed sequence is built on each read of this property. It is true when no
        /// bookmark is default, so an empty list also gives true.
        /// </summary>
        public IObservable<bool> AreSet => _bookmarks
            .Select(bookmarks => bookmarks.All(bookmark => !bookmark.IsDefault))
            .DistinctUntilChanged()
            .Replay(1)
            .RefCount();

        /// <summary>
        /// Saved bookmarks are kept when at least one is set and their order fits the activity's
        /// preset. Otherwise a candidate list is taken from analysis, or from the preset when
        /// analysis has nothing. Saved lists that have set bookmarks but a wrong order are merged
        /// with the candidate. A saved list with nothing set is replaced by the candidate.
        /// </summary>
        private (Take? TakeEntity, Interfaces.Analysis.Bookmarks.BookmarkList Bookmarks) GetOrCreateBookmarksForTake(
            Take? takeEntity,
            Optional<IReadOnlyCollection<AnalysedBookmark>> analysisBasedBookmarks)
        {
            if (takeEntity == null) return (takeEntity, default);
            Interfaces.Analysis.Bookmarks.BookmarkList savedBookmarks = takeEntity.GetBookmarks();

            bool areSavedBookmarksMonotonicAccordingToPreset =
                BookmarksFactory.AreBookmarksMonotonicAccordingToPreset(takeEntity.Activity, savedBookmarks);
            bool areAnyBookmarksSet = savedBookmarks.Any(v => !v.IsDefault);

            if (areSavedBookmarksMonotonicAccordingToPreset && areAnyBookmarksSet)
                return (takeEntity, savedBookmarks);


            Interfaces.Analysis.Bookmarks.BookmarkList bookmarks =
                GetBookmarksFromAnalysis(analysisBasedBookmarks, savedBookmarks, out Interfaces.Analysis.Bookmarks.BookmarkList bookmarksFromAnalysis)
                    ? bookmarksFromAnalysis
                    : BookmarksFactory.CreatePreset(takeEntity);

            if (!areSavedBookmarksMonotonicAccordingToPreset && areAnyBookmarksSet)
                return (takeEntity, BookmarksFactory.MergeBookmarkLists(takeEntity.Activity, savedBookmarks, bookmarks));

            return (takeEntity, bookmarks);
        }

        private bool GetBookmarksFromAnalysis(
            Optional<IReadOnlyCollection<AnalysedBookmark>> analysisBasedBookmarks,
            Interfaces.Analysis.Bookmarks.BookmarkList savedBookmarks,
            out Interfaces.Analysis.Bookmarks.BookmarkList bookmarks)
        {
            // A missing or empty analysis result reports false, so the caller falls back to the
            // activity preset.
            if (!analysisBasedBookmarks.HasValue || analysisBasedBookmarks.Value.Count <= 0)
            {
                bookmarks = default;
                return false;
            }

            List<Bookmark> fromAnalysis = analysisBasedBookmarks.Value
                .Select(v => v.Info.ToEntity(v.Time))
                .ToList();
            // When the converted analysis matches the saved list by type and time, the saved list
            // instance is returned. This lets the caller's later comparison find no change, so
            // nothing is written.
            if (fromAnalysis.SequenceEqual(savedBookmarks, BookmarkTypeAndTimeComparer))
            {
                bookmarks = savedBookmarks;
                return true;
            }

            bookmarks = new Interfaces.Analysis.Bookmarks.BookmarkList(fromAnalysis);
            return true;
        }

        public IObservable<Interfaces.Analysis.Bookmarks.BookmarkList> Bookmarks => _bookmarks;

        /// <summary>
        /// The flag is set in finally, so a second call does nothing even if the first dispose
        /// threw.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                _subs.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public async Task SetBookmarksAsync(Interfaces.Analysis.Bookmarks.BookmarkList bookmarks)
        {
            // Only the copy made by ToList is passed to the write.
            await _unitOfWork.DoAsync(db => db.UpdateBookmarksForTake(_takeId, bookmarks.ToList()));
        }

        public TimeSpan? TryGetBookmark(int bookmarkIndex)
        {
            // This blocks the caller until the observable yields. With an active subscription it
            // returns the replayed latest list; without one, it waits for the take to load.
            Interfaces.Analysis.Bookmarks.BookmarkList bookmarksList = Task.Run(async () => await _bookmarks.FirstAsync()).Result;
            // For example, with 3 bookmarks, index 3 or more logs a warning and returns null.
            if (bookmarksList.Count <= bookmarkIndex)
            {
                Log.Analysis.Warn($"Unable to get bookmark {bookmarkIndex}, only {bookmarksList.Count} number of bookmarks found");
                return null;
            }

            return bookmarksList[bookmarkIndex].Time;
        }

        public TimeSpan? TryGetBookmark(Guid bookmarkTypeGuid)
        {
            Interfaces.Analysis.Bookmarks.BookmarkList bookmarksList = Task.Run(async () => await _bookmarks.FirstAsync()).Result;
            // The lookup by type id is left to BookmarksFactory.TryGetBookmark on the current
            // list.
            return BookmarksFactory.TryGetBookmark(bookmarksList, bookmarkTypeGuid);
        }

        public Task<Interfaces.Analysis.Bookmarks.BookmarkList> UpdateBookmarkPositionAsync(int bookmarkIndex, TimeSpan position)
        {
            return Task.Run(
                async () =>
                {
                    ActivityEnum activity = _dataView.Activity.Latest();
                    var bookmarksList = await _bookmarks.FirstAsync();
                    // An index past the end leaves the list unchanged: it is returned without
                    // writing.
                    if (bookmarksList.Count <= bookmarkIndex)
                    {
                        Log.Analysis.Warn($"Unable to update bookmark {bookmarkIndex}, only {bookmarksList.Count} number of bookmarks found. Take activity: {activity}.");
                        return bookmarksList;
                    }

                    var bookmark = bookmarksList[bookmarkIndex];
                    // The bookmark is addressed by its type id, not its position, so the new times
                    // come from CopyBookmarksWithNewTimes using the current activity.
                    Interfaces.Analysis.Bookmarks.BookmarkList newBookmarks = BookmarksFactory.CopyBookmarksWithNewTimes(activity, bookmarksList, bookmark.TypeID, position);
                    // The returned list is the one just written; subscribers to Bookmarks see the
                    // change only once the pipeline produces again.
                    await SetBookmarksAsync(newBookmarks);
                    return newBookmarks;
                });
        }

        public void ResetBookmarks()
        {
            // An empty saved list has no set bookmarks. The next result built for this take
            // therefore comes from analysis or the preset.
            _unitOfWork.Do(c => c.UpdateBookmarksForTake(_takeId, new List<Bookmark>()));
        }

        public Task<Interfaces.Analysis.Bookmarks.BookmarkList> UpdateBookmarksAsync((Guid bookmarkTypeId, TimeSpan newTime)[] bookmarksTypeIdAndTime)
        {
            return Task.Run(
                async () =>
                {
                    ActivityEnum activity = _dataView.Activity.Latest();
                    var bookmarksList = await _bookmarks.FirstAsync();
                    // All requested type and time pairs are applied in one copy, so they are
                    // persisted in a single write.
                    var newBookmarks = BookmarksFactory.CopyBookmarksWithNewTimes(activity, bookmarksList, bookmarksTypeIdAndTime);
                    await SetBookmarksAsync(newBookmarks);

                    return newBookmarks;
                });
        }
        public bool IsDisposed => _isDisposed;

        /// <summary>
        /// Only type id and time are compared; other bookmark fields do not count as a change.
        /// </summary>
        private static readonly IEqualityComparer<Bookmark> BookmarkTypeAndTimeComparer =
            new ValueComparer<Bookmark>(v => v.TypeID, v => v.Time);
    }
}
