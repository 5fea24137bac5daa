using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel;

public sealed class StudentOrGroupComparer : IComparer<IStudentOrGroupVM>
{
    private readonly bool _ascending;
    private readonly StudentOrGroupSortOption _sortOption;

    public StudentOrGroupComparer(StudentOrGroupSortSettings settings)
    {
        // A null settings object gives LastName with descending order.
        _sortOption = settings?.SortOption ?? StudentOrGroupSortOption.LastName;
        _ascending = settings?.Ascending ?? false;
    }

    public int Compare(IStudentOrGroupVM? x, IStudentOrGroupVM? y)
    {
        // A null on either side compares as equal, so nulls do not sort to either end.
        if (y is null || x is null) return 0;
        // LastName compares first names and every other option compares last names, even
        // though the name suggests the reverse. Only one name field is compared, never both.
        var sortLastName = _sortOption != StudentOrGroupSortOption.LastName;

        // Groups use their whole Name as both first and last word.
        var xFirstWord = x.IsStudent ? x.StudentDetails.FirstName : x.Name;
        var xLastWord = x.IsStudent ? x.StudentDetails.LastName : x.Name;
        var yFirstWord = y.IsStudent ? y.StudentDetails.FirstName : y.Name;
        var yLastWord = y.IsStudent ? y.StudentDetails.LastName : y.Name;
        if (_ascending)
        {
            return sortLastName
              ? string.Compare(xLastWord, yLastWord, StringComparison.InvariantCultureIgnoreCase)
              : string.Compare(xFirstWord, yFirstWord, StringComparison.InvariantCultureIgnoreCase);
        }
        // Descending order swaps the operands rather than negating the result.
        return sortLastName
          ? string.Compare(yLastWord, xLastWord, StringComparison.InvariantCultureIgnoreCase)
          : string.Compare(yFirstWord, xFirstWord, StringComparison.InvariantCultureIgnoreCase);
    }
}
