/*
 * Orders strings so that embedded digit runs compare by numeric value instead of character by
 * character, ignoring spaces. Each distinct input's split parts are cached in a per-instance
 * dictionary that grows with every new string compared.
 */
using System.Text.RegularExpressions;

namespace TelnoRen.Utilities;

/// <summary>
/// Creates a comparer instance that compares strings in a way that what humans percieve as "natural", instead of using string.CompareOrdinal.
/// </summary>
public sealed partial class NaturalComparer : Comparer<string>
{
    private readonly Dictionary<string, string[]> _table;

    public NaturalComparer()
    {
        _table = [];
    }

    public override int Compare(string? x, string? y)
    {
        // A null on either side compares equal to anything.
        if (x == null || y == null)
            return 0;
        if (x == y)
            return 0;
        if (!_table.TryGetValue(x, out var lefts))
        {
            // The capturing group keeps digit runs as their own elements: "file10b" splits to
            // ["file","10","b"], and "10a" to ["","10","a"] with an empty leading part.
            lefts = RegexNaturalNumbers().Split(x.Replace(" ", ""));
            _table.Add(x, lefts);
        }
        if (!_table.TryGetValue(y, out var rights))
        {
            rights = RegexNaturalNumbers().Split(y.Replace(" ", ""));
            _table.Add(y, rights);
        }
        // The first differing part decides; equal parts are skipped.
        for (var i = 0; i < lefts.Length && i < rights.Length; i++)
        {
            if (lefts[i] != rights[i])
                return PartCompare(lefts[i], rights[i]);
        }
        // When all shared parts match, the string with fewer parts sorts first.
        if (rights.Length > lefts.Length)
            return -1;
        return lefts.Length > rights.Length ? 1 : 0;
    }

    private static int PartCompare(string left, string right)
    {
        // Both parts must parse as int to compare numerically: "2" against "10" gives -1. Text
        // parts, or digit runs too long for int, fall back to ordinal comparison.
        if (!int.TryParse(left, out int leftNumber))
            return string.Compare(left, right, StringComparison.Ordinal);
        if (!int.TryParse(right, out int rightNumber))
            return string.Compare(left, right, StringComparison.Ordinal);
        return leftNumber.CompareTo(rightNumber);
    }

    [GeneratedRegex("([0-9]+)")]
    private static partial Regex RegexNaturalNumbers();
}
