/*
 * Keeps an observable, time-ordered bookmark list for one take and recomputes it whenever the
 * repository reports an update to that take or the bookmark analysis emits new results. The
 * constructor combines the take stream with the analysed bookmarks. Stored bookmarks with at least
 * one non-default entry take priority; otherwise analysed bookmarks are written back to the
 * repository and published. Edits (position updates, bulk updates, reset) only write to the
 * repository, so the published value changes only if the repository then raises UpdatedTake for
 * this take. Without a repository, the take's own bookmarks are published and edits do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData.Kernel;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis
{
    public class BookmarksModel : IBookmarksModel
    {
        private readonly IDbRepository? _repository;
        private readonly ITakeDataView _dataView;
        private bool _isDisposed;
        private readonly int _takeId;
        private readonly INonBlockingObservable<Take> _takeObs;
        /// <summary>
        /// Holds the latest published bookmarks and is null until the combined stream first emits;
        /// Value and FirstAsync read the current value from here.
        /// </summary>
        private readonly BehaviorSubject<Bookmarks?> _bookmarks = new BehaviorSubject<Bookmarks?>(null);
        private readonly CompositeDisposable _subs = new CompositeDisposable();

        public BookmarksModel(Take takeEntity, ITakeDataView dataView, ISportBookmarkAnalysisFactory sportBookmarkAnalysisFactory, IDbRepository? repository)
        {
            _takeId = takeEntity.id;
            _repository = repository;
            _dataView = dataView ?? throw new ArgumentNullException(nameof(dataView));

            if (repository != null)
            {
                // Re-reads the take with its video and data each time the repository reports a
                // change to this take's id, skipping repeated identical notifications.
                var takeObs = Observable.FromEvent<ITakeInfo>(
                    h => repository.UpdatedTake += h, h => repository.UpdatedTake -= h)
                    .SkipReentrantCalls()
                    .Where(v=> v.id == takeEntity.id)
                    .DistinctUntilChanged()
                    .Select(v => repository.DoReadOnly(c=>c.GetTakeWithVideoAndData(v.id)))
                    ;
                // StartWith seeds the stream with the constructor's take, so a value exists before
                // any repository event arrives and Latest() has something to return.
                _takeObs = takeObs
                    .StartWith(takeEntity)
                    .CastToNonBlocking();
            }
            else
            {
                _takeObs = Observable.Return(takeEntity).CastToNonBlocking();
            }

            var analysedBookmarks = sportBookmarkAnalysisFactory.AnalysedBookmarks;

            // CombineLatest emits only after both the take stream and the analysis stream have
            // produced a value, so nothing is published until the analysis emits at least once.
            _subs.Add(_takeObs
                .CombineLatest(analysedBookmarks, (take, analyzedBookmarks) => _repository == null ? take.GetBookmarks() : GetOrCreateBookmarksForTake(take, analyzedBookmarks))
                .DistinctUntilChanged()
                .Subscribe(newBookmarks =>
                {
                    // Indices must match time order before subscribers see the list, because
                    // index-based lookups below depend on that ordering.
                    newBookmarks.EnforceTimeOrderMatchesIndices();
                    _bookmarks.OnNext(newBookmarks);
                }));
        }

        /// <summary>
        /// Stored bookmarks win when the factory found existing ones with at least one non-default
        /// entry. Otherwise, non-empty analysis results replace them unless they already match by
        /// type and time. For example, if the stored entries are all default and the analysis
        /// yields three different entries, the three are written and returned. If the analysis is
        /// empty or missing, the factory's result is returned as is.
        /// </summary>
        private Bookmarks GetOrCreateBookmarksForTake(Take takeEntity, Optional<IReadOnlyCollection<AnalysedBookmark>> analysisBasedBookmarks)
        {
            var bookmarksForTake = BookmarksFactory.Create(takeEntity, out var created);
            if (!created && bookmarksForTake.Any(v => !v.IsDefault))
            {
                // Only use the cached bookmarks if we're coming from a real db since currently we're not caching 
                //  the generated video of a take. This means that we will lose data between launches of the app
                //  if we cache the generated bookmarks.
                return bookmarksForTake;
            }

            if (analysisBasedBookmarks.HasValue && analysisBasedBookmarks.Value.Count > 0)
            {
                // Generated bookmarks
                var analysedBookmarks = analysisBasedBookmarks.Value
                    .Select(v => new Bookmark(v.Info, v.Time, false))
                    .ToList();

                // The comparison uses only TypeID and Time, so entries that differ only in other
                // fields count as equal and cause no write.
                if (analysedBookmarks.SequenceEqual(bookmarksForTake, bookmarkTypeAndTimeComparer))
                {
                    // No need to store or do anything
                    return bookmarksForTake;
                }

                _repository?.Do(
                    c => c.UpdateBookmarksForTake(takeEntity.id, analysedBookmarks),
                    SessionFlushAction.AutoFlush /* no need to flush */, SqliteTransactionLevel.Unspecified);
                return new Bookmarks(analysedBookmarks);
            }

            return bookmarksForTake;
        }

        /// <inheritdoc />
        public IObservable<Bookmarks?> Bookmarks => _bookmarks;

        /// <inheritdoc />
        public void Dispose()
        {
            // A second call returns at once; setting the flag in finally means a throwing Dispose
            // is not retried.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _bookmarks.Dispose();
                _subs.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Only persists the bookmarks and does not push to the subject; with no repository this
        /// does nothing.
        /// </summary>
        public void SetBookmarks(Bookmarks bookmarks)
        {
            _repository?.Do(
                db => db.UpdateBookmarksForTake(_takeId, bookmarks.ToList()),
                SessionFlushAction.AutoFlush, SqliteTransactionLevel.Unspecified);
        }

        /// <inheritdoc />
        public TimeSpan? TryGetBookmark(int bookmarkIndex)
        {
            var bookmarks = _bookmarks.Value.ToArray();
            // An index at or past the end logs a warning and returns null. For example, with 3
            // bookmarks, index 3 is rejected.
            if (bookmarks.Length <= bookmarkIndex)
            {
                Log.Analysis.Warn(
                    $"Unable to get bookmark {bookmarkIndex}, only {bookmarks.Length} number of bookmarks found");
                return null;
            }

            return bookmarks[bookmarkIndex].Time;
        }

        /// <inheritdoc />
        public TimeSpan? TryGetBookmark(Guid bookmarkTypeGuid)
        {
            return BookmarksFactory.TryGetBookmark(_bookmarks.Value, bookmarkTypeGuid);
        }

        /// <inheritdoc />
        public Task<Bookmarks> UpdateBookmarkPositionAsync(int bookmarkIndex, TimeSpan position)
        {
            // The snapshot is taken before the background task runs, so the copy is based on the
            // bookmarks at call time. The same snapshot is returned unchanged when the index is
            // out of range or the copy fails.
            var currentBookmarks = _bookmarks.Value;
            var bookmarks = currentBookmarks.ToArray();
            if (bookmarks.Length <= bookmarkIndex)
            {
                Log.Analysis.Warn(
                    $"Unable to update bookmark {bookmarkIndex}, only {bookmarks.Length} number of bookmarks found");
                return Task.FromResult(currentBookmarks);
            }

            var bookmark = bookmarks[bookmarkIndex];

            return Task.Run(() =>
            {
                try
                {
                    // The change is identified by the type id of the bookmark at the index, not by
                    // the index itself, and is applied using the latest sport from the data view.
                    var newBookmarks = BookmarksFactory.CopyBookmarksWithNewTimes(
                        _dataView.Sport.Latest(),
                        currentBookmarks,
                        Guid.Parse(bookmark.TypeID), position);
                    SetBookmarks(newBookmarks);
                    return newBookmarks;
                }
                catch (ArgumentException e)
                {
                    Log.Model.Warn(e, "Unable to set bookmark time");
                    return currentBookmarks;
                }
            });
        }

        /// <inheritdoc />
        public void ResetBookmarks()
        {
            // Uses the latest take from the stream, which may be the re-read one, and stores an
            // empty list for it.
            var take = _takeObs.Latest();
            _repository?.Do(
                c => c.UpdateBookmarksForTake(take.id, new List<Bookmark>()),
                SessionFlushAction.AutoFlush, SqliteTransactionLevel.Unspecified);
        }

        /// <inheritdoc />
        public Task<Bookmarks> UpdateBookmarksAsync((Guid typeId, TimeSpan time)[] bookmarksTypeIdAndTime)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var sport = _dataView.Sport.Latest();
                    // The subject always has a current value, so this completes immediately with
                    // the latest bookmarks.
                    var oldBookmarks = await _bookmarks.FirstAsync();
                    var newBookmarks = BookmarksFactory.CopyBookmarksWithNewTimes(sport, oldBookmarks, bookmarksTypeIdAndTime);
                    SetBookmarks(newBookmarks);
                    return newBookmarks;
                }
                catch (Exception e)
                {
                    // Logs and rethrows, so the returned task faults instead of yielding the old
                    // bookmarks.
                    Log.Model.Error(e, "Error occurred.");
                    throw;
                }

            });
        }

        /// <inheritdoc />
        public bool IsDisposed => _isDisposed;

        /// <summary>
        /// Treats two bookmarks as equal when their TypeID and Time match, ignoring other fields.
        /// </summary>
        private static readonly IEqualityComparer<Bookmark> bookmarkTypeAndTimeComparer = new ValueComparer<Bookmark>(
            v => v.TypeID,
            v => v.Time);
    }
}
