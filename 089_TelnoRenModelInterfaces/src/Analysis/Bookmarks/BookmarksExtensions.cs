using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

public static class BookmarksExtensions
{
    /// <summary>
    /// Returns the first bookmark whose type matches, or null when none does; if a list holds the
    /// same type twice, later ones are never found.
    /// </summary>
    public static Bookmark? TryGetBookmarkFromTypeID(this BookmarkList bookmarks, Guid bookmarkTypeID)
    {
        return bookmarks.FirstOrDefault((v) => v.TypeID.Equals(bookmarkTypeID));
    }
    
    public static AnalysedBookmark? TryGetBookmarkFromTypeID(this IEnumerable<AnalysedBookmark> bookmarks, Guid bookmarkTypeID)
    {
        return bookmarks.FirstOrDefault((v) => v.Info.TypeID.Equals(bookmarkTypeID));
    }

    /// <summary>
    /// Checks if all bookmarks have increasing times matching their idex order in the colleciton.
    /// It does not mean all windows are non-emtpy, which would be ok in some scenarios.
    /// </summary>
    public static void EnforceTimeOrderMatchesIndices(this IEnumerable<Bookmark> bookmarks)
    {
        // Throws rather than returning false, so callers can use it as a guard before treating
        // index order as time order.
        if (!bookmarks.TimeOrderMatchesIndices()) throw new InvalidOperationException("Incorrect bookmarks ordering");
    }

    /// <summary>
    /// Checks if all bookmarks have increasing times matching their idex order in the colleciton.
    /// It does not mean all windows are non-emtpy, which would be ok in some scenarios.
    /// </summary>
    public static bool TimeOrderMatchesIndices(this IEnumerable<AnalysedBookmark> bookmarks)
    {
        return bookmarks.Select((v) => v.Time).IsIncreasing();
    }

    /// <summary>
    /// An empty or single-item sequence is treated as ordered, as far as IsIncreasing allows.
    /// </summary>
    public static bool TimeOrderMatchesIndices(this IEnumerable<Bookmark> bookmarks)
    {
        return bookmarks.Select((v) => v.Time).IsIncreasing();
    }

    /// <summary>
    /// True when the new bookmark comes later in the preset order but sits earlier in time. A type
    /// missing from presetOrder gets index -1, so it always counts as first.
    /// </summary>
    public static bool ShouldMoveBookmarkForward(this Bookmark newBookmark, Bookmark other, Guid[] presetOrder)
    {
        return Array.IndexOf(presetOrder, newBookmark.TypeID) > Array.IndexOf(presetOrder, other.TypeID) &&
               newBookmark.Time < other.Time;
    }

    /// <summary>
    /// Mirror of ShouldMoveBookmarkForward: earlier in the preset order but later in time. A type
    /// missing from presetOrder gets index -1, so it can never be the earlier one here.
    /// </summary>
    public static bool ShouldMoveBookmarkBack(this Bookmark newBookmark, Bookmark other, Guid[] presetOrder)
    {
        return Array.IndexOf(presetOrder, newBookmark.TypeID) < Array.IndexOf(presetOrder, other.TypeID) &&
               newBookmark.Time > other.Time;
    }
}
