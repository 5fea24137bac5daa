/*
 * Extension methods on the database context that keep a set of favourite activities and switch a
 * take to another activity. The Add method stores at most one row per activity. Add does nothing
 * when the favourite already exists, and Delete does nothing when it is absent.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Activities;
using System.Linq;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Entities.Activities;

public static class ActivityFavoriteExtensions
{
    public static List<ActivityFavorite> GetFavoriteActivities(this IScDbContext context)
    {
        // Sorted by the activity enum's underlying value, not by its name.
        var models = context.ActivityFavorites.OrderBy(o => o.Activity).ToList();
        return models;
    }
    
    public static void AddFavoriteActivity(this IScDbContext context, ActivityEnum activity)
    {
        if (context.ActivityFavorites.Any(f => (int)f.Activity == (int)activity))
            return;
        var favActivity = new ActivityFavorite { Activity = activity };
        context.ActivityFavorites.AddAndSaveChanges(favActivity);
    }
    
    public static void DeleteFavoriteActivity(this IScDbContext context, ActivityEnum activity)
    {
        var existingFavActivity = context.ActivityFavorites
            .FirstOrDefault(f => (int)f.Activity == (int)activity);
        if (existingFavActivity is null)
            return;
        context.ActivityFavorites.RemoveAndSaveChanges(existingFavActivity);
    }

    public static void UpdateActivityForTake(this IScDbContext context, int takeId, ActivityEnum activity)
    {
        var take = context.Takes.Find(takeId);
        // Nothing changes when the take is missing or already has this activity, so a same-value
        // call keeps the take's bookmarks.
        if (take is null || take.Activity == activity) return;
        
        // Remove existing bookmarks
        foreach (var bookmark in take.Bookmarks.ToList())
            context.Bookmarks.Remove(bookmark);

        // The bookmarks were iterated from a ToList copy, so removing them does not alter the
        // collection mid-loop. Clearing the navigation afterwards keeps the take from still
        // listing the deleted rows.
        take.Bookmarks.Clear();
        take.Activity = activity;
        
        context.Takes.UpdateAndSaveChanges(take);
        context.Takes.Upsert(take);
    }
}
