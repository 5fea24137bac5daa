/*
 * Base for the bookmark presets: it holds a display name, the ordered bookmark definitions and the
 * phases over them, and turns the definitions into Bookmark entities placed on a take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public abstract class BookmarksPreset
{
    public const string FullMovementPhaseName = "Total";

    /// <summary>
    /// Subclasses override this with a PhaseInfo return type, which C# allows as a covariant
    /// override of a get-only property.
    /// </summary>
    public abstract IPhase Total { get; }

    protected BookmarksPreset(string name, BookmarkInfo[] bookmarks, PhaseInfo[] phases)
    {
        Name = name;
        Bookmarks = bookmarks;
        Phases = phases;
    }

    /// <summary>
    /// Each definition's default trigger-relative offset is added to the trigger's time in the
    /// take, so an offset of -500 ms with a trigger at 3 s gives a bookmark at 2.5 s. ToEntity gets
    /// true for every bookmark, and the output follows the order of Bookmarks.
    /// </summary>
    public ICollection<Bookmark> GetDefaultBookmarks(TimeSpan triggerTimeRelativeToTake)
    {
        return Bookmarks.Select((bi) => bi.ToEntity(bi.DefaultTimeRelativeToTrigger + triggerTimeRelativeToTake, true)).ToArray();
    }

    public BookmarkInfo[] Bookmarks { get; }
    public PhaseInfo[] Phases { get; }

    public string Name { get; }
    public abstract BookmarkInfo GetBeginningOfMovementBookmark();
    public abstract BookmarkInfo GetEndOfMovementBookmark();
}
