using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Entities.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;
/// <summary>
/// Describes a kind of bookmark. TypeID is what identifies the kind when bookmarks are compared,
/// while Name is for display.
/// </summary>
public sealed class BookmarkInfo(Guid typeID, string name, TimeSpan defaultTimeRelativeToTrigger)
    : IPointOfInterest
{
    /// <summary>
    /// The default position for the bookmark. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// This is the time relative to the trigger, where you want this bookmark to be
    /// if there is no known position for it.
    /// </para>
    /// </remarks>
    public TimeSpan DefaultTimeRelativeToTrigger { get; } = defaultTimeRelativeToTrigger;

    /// <summary>
    /// The name of the bookmark.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// The id of this type of bookmark, used for comparing different bookmarks.
    /// </summary>
    public Guid TypeID { get; } = typeID;

    /// <summary>
    /// Creates a Bookmark at the given time, which may differ from DefaultTimeRelativeToTrigger.
    /// isDefault and id default to false and 0.
    /// </summary>
    public Bookmark Create(
            TimeSpan time,
            bool isDefault = false,
            Int32 id = 0) => this.ToEntity(time, isDefault, id);
}
