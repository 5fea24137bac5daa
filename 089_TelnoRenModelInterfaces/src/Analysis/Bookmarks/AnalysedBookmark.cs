namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

/// <summary>
/// A bookmark with information about where it is located.
/// </summary>
public sealed class AnalysedBookmark(BookmarkInfo info, TimeSpan time)
{
    /// <summary>
    /// Basic information about the bookmark.
    /// </summary>
    public BookmarkInfo Info { get; } = info ?? throw new ArgumentNullException(nameof(info));

    /// <summary>
    /// Unlike Info, the time is not checked and may be any value, including negative.
    /// </summary>
    public TimeSpan Time { get; } = time;
}
