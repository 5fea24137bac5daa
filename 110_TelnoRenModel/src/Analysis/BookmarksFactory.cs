/*
 * Builds and edits a sport's bookmark sets while keeping them in the order that sport's preset
 * defines. Order is checked by sorting the preset bookmarks by their default time relative to the
 * trigger, sorting the actual bookmarks by time, and comparing the two type-ID sequences. Loading
 * a take falls back to the preset defaults when its stored bookmarks fail that check. The edit
 * methods copy bookmarks with new times and throw when the result fails it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using MelraLin.ObvaNex.Dto;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Entities;
using MelraLin.Utils.Extensions;
using static MelraLin.Utils.Extensions.ListExtensions;

namespace TelnoRen.Model.Analysis
{
    /// <summary>
    /// Makes sure the correct bookmarks are created for the give sport
    /// </summary>
    internal static class BookmarksFactory
    {
        /// <summary>
        /// Creates the bookmarks of the sport's preset at the given key point times.
        /// </summary>
        public static Bookmarks Create(SportEnum sport, IList<TimeSpan?> keyPointTimes, bool isDefault = false)
        {
            // Only exactly three key point times are accepted; any other count throws.
            if (keyPointTimes.Count != 3)
            {
                throw new NotImplementedException("Hard coded support for 3 bookmarks. To be extended later.");
            }

            // Preset bookmarks are paired with times by position, and a missing time gives a null
            // entry. Zip stops at the shorter sequence, so the three slots are read through
            // GetOrDefault rather than by indexing.
            var tempBookmarks = BookmarkPresets.GetPresetForSport(sport).Bookmarks.Zip(keyPointTimes,
                    (bookmark, time) =>
                    {
                        if (!time.HasValue) return null;

                        return new Bookmark(bookmark.Name, bookmark.TypeID, time.Value, isDefault, 0);
                    })
                .ToArray();

            return new Bookmarks(new[]
            {
                tempBookmarks.GetOrDefault(0),
                tempBookmarks.GetOrDefault(1),
                tempBookmarks.GetOrDefault(2)
            });
        }

        /// <summary>
        /// This trigger time is passed to the preset when default bookmarks are generated for a
        /// take.
        /// </summary>
        private static readonly TimeSpan LegacyTriggerTime = TimeSpan.FromSeconds(3);

        internal static Bookmarks Create(Take take, out bool isPreset)
        {
            var bookmarks = take.GetBookmarks();
            // Stored bookmarks are kept only if they sort into preset order. Otherwise they are
            // replaced by the preset defaults, and isPreset reports the fallback.
            if (!AreBookmarksMonotonicAccordingToPreset(take.SportID, bookmarks))
            {
                bookmarks = CreatePreset(take);
                isPreset = true;
                
                return bookmarks;
            }

            isPreset = false;
            return bookmarks;
        }

        private static Bookmarks CreatePreset(Take take)
        {
            var bookmarkPreset = BookmarkPresets.GetPresetForSport(take.SportID);

            var defaultBookmarks = bookmarkPreset.GetDefaultBookmarks(LegacyTriggerTime);

            return new Bookmarks(defaultBookmarks);
        }

        /// <summary>
        /// Returns the time of the first bookmark whose TypeID, parsed as a Guid, equals the given
        /// one, or null when there is none.
        /// </summary>
        internal static TimeSpan? TryGetBookmark(Bookmarks bookmarks, Guid bookmarkTypeGuid) =>
            bookmarks.FirstOrDefault(v => new Guid(v.TypeID).Equals(bookmarkTypeGuid))?.Time;

        private static bool AreBookmarksMonotonicAccordingToPreset(SportEnum sport, Bookmarks bookmarks)
        {
            // The whole ID sequences must match, so a missing, extra or duplicated type also
            // fails. For example, preset defaults A at -1 s, B at 0 s and C at 0.5 s give A,B,C,
            // while bookmarks A at 2 s, C at 2.5 s and B at 3 s give A,C,B and fail.
            var assumedOrderIDs = BookmarkPresets.GetPresetForSport(sport).Bookmarks
                .OrderBy(v => v.DefaultTimeRelativeToTrigger).Select(v => v.TypeID).ToArray();
            var bookmarkIDs = bookmarks.ToArray().OrderBy(v => v.Time).Select(v => v.TypeID).ToArray();

            return assumedOrderIDs.SequenceEqual(bookmarkIDs);
        }

        private static Bookmark CopyWithNewtime(Bookmark bookmark, TimeSpan? time)
        {
            var currentBookmark = bookmark;
            // Returns null when either the time or the bookmark is missing. Otherwise it returns a
            // copy that keeps the name, take, type and id, marked as not default.
            if (time.HasValue && currentBookmark != null)
            {
                var ret = new Bookmark
                {
                    Time = time.Value,
                    IsDefault = false,
                    Name = currentBookmark.Name,
                    Take = currentBookmark.Take,
                    TypeID = currentBookmark.TypeID,
                    id = currentBookmark.id
                };
                return ret;
            }

            return null;
        }

        private static void GetBookmarkToMove(Bookmarks currentBookmarks, Guid bookmarkTypeID,
            out Bookmark leftNeighbor, out Bookmark bookmarkToMove, out Bookmark rightNeighbor)
        {
            bookmarkToMove = null;
            leftNeighbor = null;
            rightNeighbor = null;
            Bookmark leftNeighbor2 = null;
            // leftNeighbor2 trails one element behind. Once the match is found, the next element
            // becomes the right neighbor and the loop stops, so the first bookmark of that type is
            // used.
            foreach (var b in currentBookmarks)
            {
                if (bookmarkToMove != null)
                {
                    rightNeighbor = b;
                    break;
                }

                if (bookmarkTypeID.Equals(Guid.Parse(b.TypeID)))
                {
                    bookmarkToMove = b;
                    leftNeighbor = leftNeighbor2;
                }

                leftNeighbor2 = b;
            }
        }

        internal static Bookmarks CopyBookmarksWithNewTimes(SportEnum sport, Bookmarks currentBookmarks,
            Guid bookmarkTypeID, TimeSpan newTime)
        {
            var newBookmarks = new List<Bookmark>(currentBookmarks);

            GetBookmarkToMove(currentBookmarks, bookmarkTypeID, out var leftNeighbor, out var bookmarkToMove,
                out var rightNeighbor);

            if (bookmarkToMove != null)
            {
                // The new time must lie strictly between the neighbors' times; with neighbors at 1
                // s and 2 s, both 1 s and 2 s are rejected. On rejection the bookmarks are
                // returned unchanged without an error.
                if (leftNeighbor != null && newTime <= leftNeighbor.Time)
                {
                    return new Bookmarks(newBookmarks);
                }

                if (rightNeighbor != null && newTime >= rightNeighbor.Time)
                {
                    return new Bookmarks(newBookmarks);
                }

                var index = newBookmarks.IndexOf(bookmarkToMove);
                newBookmarks[index] = CopyWithNewtime(bookmarkToMove, newTime);
            }

            var ret = new Bookmarks(newBookmarks);
            // The result is checked against the preset order even when no bookmark of that type
            // was found.
            if (!AreBookmarksMonotonicAccordingToPreset(sport, ret))
            {
                throw new ArgumentException("Bookmark can not be set to time given, violates monotonic constraint",
                        nameof(newTime))
                    .AddVar(() => sport)
                    .AddVar(() => bookmarkTypeID)
                    .AddVar(() => newTime);
            }

            return ret;
        }

        internal static Bookmarks CopyBookmarksWithNewTimes(SportEnum sport, Bookmarks currentBookmarks,
            params (Guid bookmarkTypeID, TimeSpan time)[] bookmarkTypeIDAndTime)
        {
            var newBookmarks = new List<Bookmark>();

            foreach (var currentBookmark in currentBookmarks)
            {
                (Guid bookmarkTypeID, TimeSpan time) =
                    bookmarkTypeIDAndTime.FirstOrDefault(v => v.bookmarkTypeID.Equals(new Guid(currentBookmark.TypeID)));
                if (bookmarkTypeID != default(Guid))
                {
                    newBookmarks.Add(CopyWithNewtime(currentBookmark, time));
                }
                else
                {
                    // Every bookmark is copied, so all bookmarks in the result are marked not
                    // default, including unchanged ones.
                    newBookmarks.Add(CopyWithNewtime(currentBookmark, currentBookmark.Time));
                }
            }

            var ret = new Bookmarks(newBookmarks);
            // Unlike the single-bookmark overload, times outside the neighbors are not ignored
            // here; any order violation throws.
            if (!AreBookmarksMonotonicAccordingToPreset(sport, ret))
            {
                throw new ArgumentException("Bookmarks can not be set to times given, violates monotonic constraint",
                        nameof(bookmarkTypeIDAndTime))
                    .AddVar(() => sport);
            }

            return ret;
        }
    }
}
