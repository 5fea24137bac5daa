/*
 * Turns a preset bookmark into a Bookmark entity at a given time, copying its name and type. The
 * id defaults to 0, and UpdateBookmarksForTake only removes bookmarks whose Id is above zero.
 */
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;

namespace TelnoRen.Model.Interfaces.Entities.Extensions;

public static class BookmarkInfoExtensions
{
    public static Bookmark ToEntity(this BookmarkInfo presetBookmark, TimeSpan time, bool isDefault = false, int id = 0)
    {
        return new Bookmark 
        { 
            Name = presetBookmark.Name, 
            TypeID = presetBookmark.TypeID, 
            Time = time, 
            IsDefault = isDefault, 
            Id = id,
        };
    }
}
