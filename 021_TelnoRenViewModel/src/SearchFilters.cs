/*
 * Provides predicates for filtering lists by search text, where blank text matches everything.
 */
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel;

public static class SearchFilters
{
    public static bool SearchMatchesPartOfName(string searchText, IStudentOrGroupVM? studentOrGroupVm)
    {
        if (string.IsNullOrWhiteSpace(searchText)) return true;
        if (studentOrGroupVm is null) return false;

        var nameWords = studentOrGroupVm.Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        // Every space-separated search word must be a case-insensitive substring of some name
        // word, in any order. For example, "sm jo" matches "John Smith" but "jo x" does not.
        return searchText
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .All(searchWord => nameWords.Any(nameWord
                => nameWord.Contains(searchWord, StringComparison.OrdinalIgnoreCase)));
    }

    public static bool SearchMatchesPartOfDescription(string searchText, ISportDescriptionVM? sportVm)
    {
        if (string.IsNullOrWhiteSpace(searchText)) return true;
        // The whole search text is matched as one substring here, not split into words.
        return sportVm is not null && sportVm.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase);
    }
}
