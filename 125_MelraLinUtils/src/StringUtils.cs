/*
 * Parses delimited text into typed groups. The input is split into groups and each group into
 * values, and Parse converts each value before a caller-supplied function builds the group's
 * result. Results are built lazily, so conversion and indexing errors appear only when the
 * sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using MelraLin.Utils.Extensions;

namespace MelraLin.Utils
{
    public static class StringUtils
    {
        /// <summary>
        ///     example 0.2,3; 0.9,1.5
        /// </summary>

        public static IEnumerable<TParsedGroup> ParseGroups<TParsedGroup, TValue1>(
            string str,
            Func<TValue1,
            TParsedGroup> map, string groupSeparator = "; ", string valueSeparator = ",")
        {
            // Empty groups and empty values are dropped, and any values after the first are
            // ignored.
            return from xyStr in str.Split(new[] { groupSeparator }, StringSplitOptions.RemoveEmptyEntries)
                   select xyStr.Split(new[] { valueSeparator }, StringSplitOptions.RemoveEmptyEntries).ToArray().Map
                   (arr => map(StringUtils.Parse<TValue1>(arr[0])));
        }

        public static IEnumerable<TParsedGroup> ParseGroups<TParsedGroup, TValue1, TValue2>(
           string str,
           Func<TValue1, TValue2, TParsedGroup> map, string groupSeparator = "; ", string valueSeparator = ",")
        {
            // With the defaults, "0.2,3; 0.9,1.5" yields map(0.2, 3) and then map(0.9, 1.5) for
            // double arguments. A group with fewer than two values throws on indexing when
            // enumerated.
            return from xyStr in str.Split(new[] { groupSeparator }, StringSplitOptions.RemoveEmptyEntries)
                   select xyStr.Split(new[] { valueSeparator }, StringSplitOptions.RemoveEmptyEntries).ToArray().Map
                   (arr => map(StringUtils.Parse<TValue1>(arr[0]), StringUtils.Parse<TValue2>(arr[1])));
        }

        public static IEnumerable<TParsedGroup> ParseGroups<TParsedGroup, TValue1, TValue2, TValue3>(
           string str,
           Func<TValue1, TValue2, TValue3, TParsedGroup> map, string groupSeparator = "; ", string valueSeparator = ",")
        {
            // Needs at least three values per group; any extra values are ignored.
            return from xyStr in str.Split(new[] { groupSeparator }, StringSplitOptions.RemoveEmptyEntries)
                   select xyStr.Split(new[] { valueSeparator }, StringSplitOptions.RemoveEmptyEntries).ToArray().Map
                   (arr => map(StringUtils.Parse<TValue1>(arr[0]), StringUtils.Parse<TValue2>(arr[1]), StringUtils.Parse<TValue3>(arr[2])));
        }

        public static IEnumerable<TParsedGroup> ParseGroups<TParsedGroup>(string str, Func<string[], TParsedGroup> parse,
           string groupSeparator = "; ", string valueSeparator = ",")
        {
            // The raw string array goes to the caller's function, which is left to check counts
            // and convert values.
            return from xyStr in str.Split(new[] { groupSeparator }, StringSplitOptions.RemoveEmptyEntries)
                   select xyStr.Split(new[] { valueSeparator }, StringSplitOptions.RemoveEmptyEntries).ToArray().Map(parse);
        }


        public static TParsed Parse<TParsed>(string str)
        {
            var type = typeof(TParsed); 

            // Enum names or numeric text are parsed case-sensitively.
            if (type.GetTypeInfo().IsEnum)
            {
                return (TParsed) Enum.Parse(type, str);
            }

            // Invariant culture keeps "0.2" meaning two tenths whatever decimal separator the
            // current culture uses.
            return (TParsed)Convert.ChangeType(str, typeof(TParsed), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
