/*
 * Sort choice for student or group lists, made of the option, its direction and a display title.
 * GeneralSettings starts with first name ascending, and equality compares all three values.
 */
namespace MotionCatalyst.Settings.Program;

[Serializable]
public class StudentOrGroupSortSettings : IEquatable<StudentOrGroupSortSettings>
{
    public StudentOrGroupSortOption SortOption { get; set; }

    /// <summary>
    /// Leaves SortOption at its enum default, Ascending false and Title null.
    /// </summary>
    public StudentOrGroupSortSettings()
    {
    }

    public StudentOrGroupSortSettings(StudentOrGroupSortOption sortOption, bool ascending, string title)
    {
        SortOption = sortOption;
        Ascending = ascending;
        Title = title;
    }

    public bool Ascending { get; set; }
    public string? Title { get; set; }

    public bool Equals(StudentOrGroupSortSettings? other)
    {
        if (ReferenceEquals(null, other)) return false;
        if (ReferenceEquals(this, other)) return true;
        // Title is compared ordinally and case-sensitively, and two null titles count as equal.
        return SortOption == other.SortOption && Ascending == other.Ascending && string.Equals(Title, other.Title);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // An exact type match is required, so a derived instance never equals a base one.
        if (obj.GetType() != GetType()) return false;
        return Equals((StudentOrGroupSortSettings)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Mixes the three fields with 397 multipliers; unchecked lets overflow wrap, and a
            // null Title adds 0.
            return ((int)SortOption * 397 ^ Ascending.GetHashCode()) * 397 ^ (Title?.GetHashCode() ?? 0);
        }
    }
}
