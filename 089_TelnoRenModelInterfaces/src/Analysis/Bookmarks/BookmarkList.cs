using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

/// <summary>
/// A value wrapper over bookmarks that must be in time order. A default instance has no list: it
/// counts as empty, enumerates nothing and reports IsDefault as true.
/// </summary>
public readonly struct BookmarkList : IReadOnlyList<Bookmark>, IEquatable<BookmarkList>
{
    private readonly IReadOnlyList<Bookmark>? _bookmarks;

    public BookmarkList(params Bookmark[] bookmarks) : this(ToReadOnlyList(bookmarks)) { }

    public BookmarkList(IEnumerable<Bookmark>? bookmarks = null): this(ToReadOnlyList(bookmarks)) { }

    public BookmarkList(IReadOnlyList<Bookmark> bookmarks)
    {
        // Passing null directly throws; the other constructors turn null into an empty list first.
        _bookmarks = bookmarks ?? throw new ArgumentNullException(nameof(bookmarks));

        // Order is checked once at construction; the list is stored as given, so the check assumes
        // it is not changed afterwards.
        bookmarks.EnforceTimeOrderMatchesIndices();
    }

    /// <summary>
    ///  The starting time of recorded, visible data. Note that this is <b>not</b>
    ///  the value reported by some algorithms. 
    /// </summary>
    /// <remarks>
    /// While this is the first recorded data, this time is not synonymous with any particular bookmark. 
    /// </remarks>
    public TimeSpan? VisibleDataStart
    {
        get
        {
            // With no bookmarks this is null, and so is the result.
            var structLevel = this.FirstOrDefault()?.Time; ;
            // Starts half a second before the first bookmark, for example a first bookmark at 2.0
            // s gives 1.5 s.
            var margin = TimeSpan.FromSeconds(0.5);
            return structLevel - margin;
        }
    }

    /// <summary>
    /// The ending time of the structure of this swing. Data should continue slightly beyond this.
    /// </summary>
    /// <remarks>
    /// The ending time is not the same as the ending of the data collected. 
    /// </remarks>
    public TimeSpan? VisibleDataEnd
    {
        get
        {
            var structLevel = this.LastOrDefault()?.Time; ;
            // Ends one second after the last bookmark, for example a last bookmark at 4.2 s gives
            // 5.2 s.
            var margin = TimeSpan.FromSeconds(1.0);
            return structLevel + margin;
        }
    }

    /// <inheritdoc cref="IEnumerable{T}"/>>
    public IEnumerator<Bookmark> GetEnumerator()
        => _bookmarks?.OrderBy(v => v.Time).GetEnumerator() ?? Enumerable.Empty<Bookmark>().GetEnumerator();

    /// <inheritdoc cref="IEnumerable"/>>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        => GetEnumerator();

    /// <inheritdoc cref="IReadOnlyCollection{T}"/>
    public int Count => _bookmarks?.Count ?? 0;

    /// <summary>
    /// An empty list is treated as default, because All is true for no elements.
    /// </summary>
    public Boolean IsDefault => _bookmarks?.All(x => x.IsDefault) ?? true;

    private static IReadOnlyList<Bookmark> ToReadOnlyList(IEnumerable<Bookmark>? bookmarks)
    {
        // Null entries are rejected here before any list is built, so enumeration never has to
        // handle them.
        if (bookmarks is not null && bookmarks.Any(v => v is null))
            throw new ArgumentNullException(nameof(bookmarks), "One of the bookmarks was null");

        // An input that is already a read-only list is kept without copying; any other sequence is
        // copied. Null gives an empty list.
        return bookmarks as IReadOnlyList<Bookmark> ??
               bookmarks?.ToList().AsReadOnly() ?? [];
    }

    /// <inheritdoc cref="IEquatable{BookmarkList}"/>
    public bool Equals(BookmarkList other)
    {
        // Two default instances are equal. A default and an empty list are not equal, even though
        // both have a count of zero.
        if (ReferenceEquals(_bookmarks, other._bookmarks)) return true;
        // Comparison follows the stored order and uses the Bookmark equality.
        return _bookmarks != null && other._bookmarks != null &&
               _bookmarks.SequenceEqual(other._bookmarks);
    }

    /// <inheritdoc cref="Object.Equals(object?)"/>
    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        return obj is BookmarkList list && Equals(list);
    }

    /// <inheritdoc cref="Object.GetHashCode"/>
    public override int GetHashCode()
        => (_bookmarks?.GetHashCodeAggregate(17) ?? 0) * 397;

    /// <summary>
    /// Indexing reads the stored list directly and does not sort it as the enumerator does. A
    /// default instance returns null for any index.
    /// </summary>
    public Bookmark? this[int index] => _bookmarks?[index];

    public Boolean TryGet(BookmarkInfo bookmarkInfo, out Bookmark? bookmark) =>
        TryGet(bookmarkInfo.TypeID, out bookmark);

    public Boolean TryGet(Guid bookmarkTypeId, out Bookmark? bookmark)
    {
        // Returns the first match in stored order when several bookmarks share a type.
        bookmark = _bookmarks?.FirstOrDefault(x => bookmarkTypeId.Equals(x.TypeID));
        return bookmark is not null;
    }
}
