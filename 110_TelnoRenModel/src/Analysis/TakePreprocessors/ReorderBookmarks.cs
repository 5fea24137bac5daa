using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Wrappers;
using System.Linq;

namespace TelnoRen.Model.Analysis.TakePreprocessors;

/// <summary>
/// We have seen cases where the bookmarks are not in the correct order. If not all indices in
/// the bookmark list contain the bookmark with the corresponding position as if the
/// bookmark list was sorted by time, the bookmarks are reordered by time.
/// </summary>
public sealed class ReorderBookmarks: ITakePreprocessor
{
    public void Process(ITakeWithData take)
    {
        var bookmarks = take.Entity.GetBookmarks();
        var sorted =
            bookmarks.OrderBy(v => v.Time);
        
        // The sorted sequence is lazy, so no sorting is done when the order is already correct.
        if (BookmarksExtensions.TimeOrderMatchesIndices(bookmarks))
        {
            return;
        }

        // The whole list is replaced with a new time-ordered list rather than being reordered in
        // place.
        var withSortedOrder = new BookmarkList(sorted);
        take.Entity.SetBookmarks(withSortedOrder);
    }
}
