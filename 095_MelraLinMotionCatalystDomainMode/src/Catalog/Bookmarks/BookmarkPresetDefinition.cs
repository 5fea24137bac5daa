namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks;

/// <summary>
/// A named set of bookmarks and the phases between them, from the bookmarks catalog. Activities
/// name their preset by its key.
/// </summary>
public sealed record BookmarkPresetDefinition
{
    public required string Key { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// Keyed by the bookmark's key within the preset, which phases and movement bounds refer to.
    /// </summary>
    public required IReadOnlyDictionary<string, BookmarkDefinition> Bookmarks { get; init; }

    public required IReadOnlyList<PhaseDefinition> Phases { get; init; }

    /// <summary>
    /// Key of the bookmark where the movement begins.
    /// </summary>
    public required string MovementBegin { get; init; }

    /// <summary>
    /// Key of the bookmark where the movement ends.
    /// </summary>
    public required string MovementEnd { get; init; }

    /// <summary>
    /// A bookmark of a preset, placed at an offset from the trigger.
    /// </summary>
    public sealed record BookmarkDefinition(Guid Guid, string Label, TimeSpan Offset);

    /// <summary>
    /// A phase that runs from one bookmark key to another.
    /// </summary>
    public sealed record PhaseDefinition(string Name, string From, string To);
}
