using System.Linq.Expressions;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Microsoft.EntityFrameworkCore;

namespace TelnoRen.Model.Interfaces.Entities.Extensions;

public static class BookmarkListExtensions
{
    /// <summary>
    /// Returns the take's bookmarks ordered by time.
    /// </summary>
    public static BookmarkList GetBookmarks(this Take take)
    {
        // Sorts a copy; the take's own collection keeps its order.
        return new BookmarkList(take.Bookmarks
            .OrderBy(b => b.Time)
            .ToList());
    }
    
    /// <summary>
    /// Bookmarks in the list should be ordered by time and reassigned their index.
    /// </summary>
    public static void SetBookmarks(this Take take, BookmarkList bookmarks)
    {
        // Runs before the take's collection is touched, so the list is already ordered and indexed
        // when it is stored.
        bookmarks.EnforceTimeOrderMatchesIndices();
        
        // Replaces the whole collection, so bookmarks not in the list are dropped from the take.
        take.Bookmarks.Clear();
        foreach (var bookmark in bookmarks)
        {
            take.Bookmarks.Add(bookmark);
        }
    }
    
    /// <summary>
    /// Two bookmarks match when they have the same TypeID and the same owning take Id.
    /// </summary>
    private static readonly ValueComparer<Bookmark> BookmarkTypeAndTakeIdComparer =
        new(x => new { x.TypeID, x.Take?.Id });

    /// <summary>
    /// EF Core does not automatically update collection member changes.
    /// This extension manually reconciles the passed-in bookmark list against
    /// the database for the given take.
    ///
    /// Reconciliation strategy (preserves Bookmark.Id):
    /// - Bookmark present in both old and new (matched by TypeID + TakeId) → update it in place
    /// - Bookmark in new but not in old (matched) → mark as Added
    /// - Bookmark in old but not in new → mark as Removed
    /// </summary>
    public static void UpdateBookmarksForTake(this IScDbContext context, int takeId, IReadOnlyList<Bookmark> newBookmarks)
    {
        var existingTake = context.Takes
            .Include(t => t.Bookmarks)
            .FirstOrDefault(t => t.Id == takeId);

        // For an unknown take nothing is attached, changed or saved.
        if (existingTake == null)
            return;

        // Must run before matching, because the comparer reads Take.Id. Without it, incoming
        // bookmarks would not match stored ones and would be added again.
        foreach (var bookmark in newBookmarks)
            bookmark.Take = existingTake;

        var existingBookmarks = existingTake.Bookmarks;
        var pairs = new List<(Bookmark existing, Bookmark incoming)>();
        var toAdd = new List<Bookmark>();
        // This copy shrinks as matches are found, and only it is searched for matches.
        var remainingExisting = new List<Bookmark>(existingBookmarks);

        foreach (var incoming in newBookmarks)
        {
            // Only unmatched existing bookmarks are searched, so each stored one pairs with at most
            // one incoming bookmark.
            var match = remainingExisting.FirstOrDefault(e => BookmarkTypeAndTakeIdComparer.Equals(e, incoming));
            if (match != null)
            {
                pairs.Add((match, incoming));
                remainingExisting.Remove(match);
            }
            else
            {
                // TakeId is set along with the navigation assigned above.
                incoming.TakeId = takeId;
                toAdd.Add(incoming);
            }
        }

        foreach (var (existing, incoming) in pairs)
        {
            existing.Time = incoming.Time;
            existing.Name = incoming.Name;
            existing.TypeID = incoming.TypeID;
            existing.IsDefault = incoming.IsDefault;
            context.Bookmarks.Update(existing);
        }
        foreach (var bookmark in toAdd)
            context.Bookmarks.Add(bookmark);
        foreach (var bookmark in remainingExisting)
        {
            // Only bookmarks with a positive Id are removed; any others are left untouched.
            if (bookmark.Id > 0)
                context.Bookmarks.Remove(bookmark);
        }

        // A single save applies the updates, additions and removals together.
        context.SaveChanges();
    }
}
