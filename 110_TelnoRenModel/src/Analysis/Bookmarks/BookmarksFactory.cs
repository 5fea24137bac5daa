/*
 * Builds and edits lists of bookmarks, which are typed time marks whose expected order comes from
 * the activity's preset. Create and CreatePreset build lists from that preset. The edit methods
 * leave the given list as it is and return a new BookmarkList in which edited entries are new
 * Bookmark objects. Every edit and merge ends with AreBookmarksMonotonicAccordingToPreset.
 * MergeBookmarkLists keeps saved bookmarks and fits missing automated ones into the gaps between
 * them, shifting their times where needed.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Analysis.Bookmarks
{
    internal static class BookmarksFactory
    {
        /// <summary>
        /// Pairs each preset bookmark, in preset order, with the time at the same position, so the
        /// caller's times must follow the preset's order.
        /// </summary>
        public static BookmarkList Create(ActivityEnum activity, IList<TimeSpan?> keyPointTimes, bool isDefault = false)
        {
            // Only exactly three times are accepted; any other count throws before the preset is
            // read.
            if (keyPointTimes.Count != 3)
            {
                throw new NotImplementedException("Hard coded support for 3 bookmarks. To be extended later.");
            }
            var preset = BookmarkPresets.GetPresetForActivity(activity);
            var bookmarks = preset.Bookmarks
                .Zip(keyPointTimes, (bookmark, time) =>
                {
                    // A null time gives a null entry in that slot instead of dropping it, so later
                    // slots keep their positions.
                    return time == null ? null : new Bookmark
                    {
                        Name = bookmark.Name,
                        TypeID = bookmark.TypeID,
                        Time = time.Value,
                        IsDefault = isDefault
                    };
                }).ToArray();

            // The result is built from slots 0, 1 and 2 by index, so it always has three entries,
            // and any of them may be null.
            return new BookmarkList(new[]{ bookmarks.GetOrDefault(0), bookmarks.GetOrDefault(1), bookmarks.GetOrDefault(2) });
        }

        /// <summary>
        /// Fixed trigger time that the preset's relative default offsets are added to when a take
        /// has no bookmarks of its own.
        /// </summary>
        private static readonly TimeSpan LegacyTriggerTime = TimeSpan.FromSeconds(3);

        public static BookmarkList CreatePreset(Take take)
        {
            var preset=BookmarkPresets.GetPresetForActivity(take.Activity);   
            return new BookmarkList(preset.GetDefaultBookmarks(LegacyTriggerTime));
        }

        internal static TimeSpan? TryGetBookmark(BookmarkList bookmarks, Guid bookmarkTypeGuid)
        {
            // Returns the time of the first bookmark of the given type, or null when the list has
            // no bookmark of that type.
            return bookmarks.FirstOrDefault(v => v.TypeID.Equals(bookmarkTypeGuid))?.Time;
        }
        
        public static bool AreBookmarksMonotonicAccordingToPreset(ActivityEnum activity, BookmarkList bookmarks)
        {
            var preset = BookmarkPresets.GetPresetForActivity(activity);

            // The expected order is the preset's bookmark types sorted by their default offset
            // from the trigger.
            var rightOrder = preset.Bookmarks.OrderBy(v => v.DefaultTimeRelativeToTrigger).Select(v => v.TypeID).ToArray();
            var currentOrder = bookmarks.ToArray().OrderBy(v => v.Time).Select(v => v.TypeID).ToArray();

            // The sequences must match in both order and length, so a missing or extra bookmark
            // type also gives false.
            return rightOrder.SequenceEqual(currentOrder);
        }

        private static Bookmark CopyWithNewtime(Bookmark bookmark, TimeSpan? time)
        {
            var oldBookmark = bookmark;
            // A null time or a null bookmark yields null. Any copy is marked as not default
            // because it now carries a chosen time, while its Id, Take, Name and TypeID are kept.
            if (time != null && oldBookmark != null)
            {
                return new Bookmark
                {
                    Time = time.Value,
                    IsDefault = false,
                    Name = oldBookmark.Name,
                    Take = oldBookmark.Take,
                    TypeID = oldBookmark.TypeID,
                    Id = oldBookmark.Id,
                };
            }
            return null;
        }
        
        /// <summary>
        /// Neighbors are taken by list position, not by time, so they are the bookmarks just before
        /// and after only if the list is already sorted by time. Only the first bookmark of the
        /// given type is found.
        /// </summary>
        private static void GetBookmarkToMove(BookmarkList currentBookmarks, Guid bookmarkTypeID, out Bookmark leftNeighbor, out Bookmark bookmarkToMove, out Bookmark rightNeighbor)
        {
            bookmarkToMove = null;
            leftNeighbor = null;
            rightNeighbor = null;
            var priorBookmark = (Bookmark)null;
            foreach (var bookmark in currentBookmarks)
            {
                // The loop stops one step after the match, once the following entry has been
                // recorded as the right neighbor.
                if (bookmarkToMove != null)
                {
                    rightNeighbor = bookmark;
                    break;
                }
                if (bookmarkTypeID.Equals(bookmark.TypeID))
                {
                    bookmarkToMove = bookmark;
                    leftNeighbor = priorBookmark;
                }
                priorBookmark = bookmark;
            }
        }

        /// <summary>
        /// Moves one bookmark to newTime, but only if the new time stays strictly between its list
        /// neighbors. For example, with neighbors at 1s and 3s, a newTime of 2s is applied, while
        /// 1s or 3s leaves the list unchanged.
        /// </summary>
        internal static BookmarkList CopyBookmarksWithNewTimes(ActivityEnum activity, BookmarkList currentBookmarks, Guid bookmarkTypeID, TimeSpan newTime)
        {
            var newBookmarks = new List<Bookmark>(currentBookmarks);
            GetBookmarkToMove(currentBookmarks, bookmarkTypeID, out Bookmark leftNeighbor, out Bookmark bookmarkToMove, out Bookmark rightNeighbor);

            if (bookmarkToMove != null)
            {
                // Out-of-range times return an unchanged copy without throwing.
                if (leftNeighbor != null && newTime <= leftNeighbor.Time)
                {
                    // Don't do any modification, there should be code calling this that does the validation
                    return new BookmarkList(newBookmarks);
                }
                if (rightNeighbor != null && newTime >= rightNeighbor.Time)
                {
                    // Don't do any modification, there should be code calling this that does the validation
                    return new BookmarkList(newBookmarks);
                }

                // The moved entry is replaced in place by a new object, so the list keeps its
                // order and the caller's bookmark object is not changed.
                var indexOf = newBookmarks.IndexOf(bookmarkToMove);
                newBookmarks[indexOf] = CopyWithNewtime(bookmarkToMove, newTime);
            }

            var takeBookmarkList = new BookmarkList(newBookmarks);
            // This check also runs when no bookmark of that type was found, so an existing list
            // that is already out of order still throws.
            if (!BookmarksFactory.AreBookmarksMonotonicAccordingToPreset(activity, takeBookmarkList))
            {
                throw new ArgumentException($"Bookmark can not be set to time given, violates monotonic constraint", nameof(newTime))
                    .AddData(activity, nameof(activity))
                    .AddData(bookmarkTypeID, nameof(bookmarkTypeID))
                    .AddData(newTime, nameof(newTime));
            }
            return takeBookmarkList;
        }

        internal static BookmarkList CopyBookmarksWithNewTimes(ActivityEnum activity, BookmarkList currentBookmarks, params (Guid bookmarkTypeID, TimeSpan newTime)[] bookmarkTypeIDAndTime)
        {
            var newBookmarks = new List<Bookmark>();
            foreach (var currentBookmark in currentBookmarks)
            {
                // When no tuple matches, FirstOrDefault gives a default tuple whose Guid is empty,
                // and that is how a missing match is detected. Tuples for types not in the list
                // are ignored.
                var (guid, timeSpan) = bookmarkTypeIDAndTime.FirstOrDefault(v => v.bookmarkTypeID.Equals(currentBookmark.TypeID));
                
                if (guid != default(Guid))
                {
                    newBookmarks.Add(CopyWithNewtime(currentBookmark, timeSpan));
                }
                else
                {
                    // Unmatched bookmarks are copied too, so every entry in the result is a new
                    // object marked as not default.
                    newBookmarks.Add(CopyWithNewtime(currentBookmark, currentBookmark.Time));
                }
            }
            
            var takeBookmarkList = new BookmarkList(newBookmarks);

            if (!BookmarksFactory.AreBookmarksMonotonicAccordingToPreset(activity, takeBookmarkList))
            {
                throw new ArgumentException($"Bookmarks can not be set to times given, violates monotonic constraint", nameof(bookmarkTypeIDAndTime))
                    .AddData(activity, nameof(activity));
            }
            return takeBookmarkList;
        }
        
        public static BookmarkList MergeBookmarkLists(ActivityEnum activity, BookmarkList savedBookmarks, BookmarkList automatedBookmarks)
        {
            var automatedTypeIds = new HashSet<Guid>(automatedBookmarks.Select(pb => pb.TypeID));
            // Only saved bookmarks whose type the automation also produced are kept, sorted by
            // time, so the move helpers can walk them in time order.
            var filteredBookmarks = savedBookmarks.Where(b => automatedTypeIds.Contains(b.TypeID)).OrderBy(b => b.Time).ToList();

            var presetOrder = BookmarkPresets.GetPresetForActivity(activity).Bookmarks.OrderBy(v => v.DefaultTimeRelativeToTrigger).Select(v => v.TypeID).ToArray();
            var filteredTypeIds = new HashSet<Guid>(filteredBookmarks.Select(bm => bm.TypeID));

            var finalBookmarks = new List<Bookmark>(filteredBookmarks);
            // Each automated bookmark whose type has no saved entry is added, possibly moved so
            // that it fits between the saved ones.
            finalBookmarks.AddRange(automatedBookmarks.Where(b => !filteredTypeIds.Contains(b.TypeID))
                .Select(b => MoveBookmarkIfNecessary(filteredBookmarks, b, presetOrder)));

            var takeBookmarkList = new BookmarkList(finalBookmarks.OrderBy(b => b.Time));

            // If the merged list does not follow the preset order, the saved bookmarks are
            // discarded and the automated list is returned as it is.
            if (!AreBookmarksMonotonicAccordingToPreset(activity, takeBookmarkList))
            {
                return automatedBookmarks;
            }

            return takeBookmarkList;
        }

        private static Bookmark MoveBookmarkIfNecessary(IReadOnlyList<Bookmark> filteredBookmarks, Bookmark newBookmark, Guid[] presetOrder) {

            // Moving earlier is tried first, and moving later only when no earlier move applied.
            if (MoveBookmarkBack(newBookmark, filteredBookmarks, presetOrder, out var bookmarkA)) {
                return bookmarkA;
            }

            if (MoveBookmarkForward(newBookmark, filteredBookmarks, presetOrder, out var bookmarkB)) {
                return bookmarkB;
            }

            return newBookmark;
        }

        private static bool MoveBookmarkBack(Bookmark newBookmark, IEnumerable<Bookmark> filteredBookmarks, Guid[] presetOrder, out Bookmark movedBookmark)
        {
            var lastB = (Bookmark)null;
            // Walks the saved bookmarks from earliest to latest and stops at the first one that
            // ShouldMoveBookmarkBack reports against.
            foreach (var filteredBookmark in filteredBookmarks)
            {
                if (newBookmark.ShouldMoveBookmarkBack(filteredBookmark, presetOrder))
                {
                    // The new time is the midpoint between that saved bookmark and the one before
                    // it. With a previous bookmark at 2s and a match at 4s, the new time is 4 - (4
                    // - 2) / 2 = 3s. With no previous bookmark, a match at 4s gives 2s.
                    movedBookmark = CopyWithNewtime(newBookmark, lastB != null
                        ? filteredBookmark.Time - (filteredBookmark.Time - lastB.Time) / 2
                        : filteredBookmark.Time / 2);
                    movedBookmark.IsDefault = true; // we moved this one, it doesn't have its original time anymore
                    return true;
                }
                lastB = filteredBookmark;
            }
            movedBookmark = newBookmark;
            return false;
        }

        private static bool MoveBookmarkForward(Bookmark newBookmark, IReadOnlyList<Bookmark> filteredBookmarks, Guid[] presetOrder, out Bookmark movedBookmark)
        {
            var lastB = (Bookmark)null;
            var index = filteredBookmarks.Count;
            // Walks the saved bookmarks from latest to earliest, so lastB is the saved bookmark
            // just after the current one.
            while (index-- > 0)
            {
                var filteredBookmark = filteredBookmarks[index];
                if (newBookmark.ShouldMoveBookmarkForward(filteredBookmark, presetOrder))
                {
                    // If the match is the latest saved bookmark, the new time is 10 ms after it.
                    // Otherwise it is the midpoint to the next later bookmark, so a match at 4s
                    // with the next at 6s gives 5s.
                    movedBookmark = CopyWithNewtime(newBookmark, lastB == null
                        ? filteredBookmark.Time + TimeSpan.FromMilliseconds(10)
                        : filteredBookmark.Time + (lastB.Time - filteredBookmark.Time) / 2);
                    movedBookmark.IsDefault = true; // we moved this one, it doesn't have its original time anymore
                    return true;
                }
                lastB = filteredBookmark;
            }
            movedBookmark = newBookmark;
            return false;
        }
    }
}
