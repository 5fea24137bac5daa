namespace MelraLin.MotionCatalyst.DomainModel.Analysis;

using System;

/// <summary>
/// Represents a user/expert bookmark.
/// </summary>
/// <remarks>
/// This interface will be implemented by the Key Frame domain model; for the moment, it has been
/// greatly simplified for the External Client use case.
/// </remarks>
public interface IBookmark
{
    /// <summary>
    /// This interface describes a bookmark by name, a time within the take, and a type ID.
    /// </summary>
    bool IsDefault { get; set; }

    string Name { get; set; }

    TimeSpan Time { get; set; }

    Guid TypeID { get; set; }
}
