using System.Text.RegularExpressions;

namespace MelraLin.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces every line break ("\r\n", "\n" or "\r") with replacement; with none given the
        /// breaks are removed.
        /// </summary>
        public static string ReplaceNewlines(this string str, string replacement = "")
        {
            return str == null ? null : Regex.Replace(str, "\r\n|\n|\r", replacement);
        }

        /// <summary>
        /// Cuts str to at most maxLength characters, the suffix included; a shorter str is
        /// returned as it is.
        /// </summary>
        public static string Truncate(this string str, int maxLength, string suffix = "…")
        {
            if (str == null || str.Length <= maxLength)
                return str;
            suffix ??= string.Empty;
            return suffix.Length >= maxLength ? suffix.Substring(0, maxLength) : str.Substring(0, maxLength - suffix.Length) + suffix;
        }

        /// <summary>
        /// True for a null, empty or all-white-space string; the extension form of string.IsNullOrWhiteSpace.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Puts a tab after every line break, so a multi-line text nested under a label stays
        /// indented below it.
        /// </summary>
        public static string IndentNewLines(this string str)
        {
            return str == null ? null : Regex.Replace(str, "\r\n|\n|\r", m => m.Value + "\t");
        }

        /// <summary>
        /// True when the text is not empty and holds only letters and digits.
        /// </summary>
        public static bool IsAlphaNumeric(this string str)
        {
            if (string.IsNullOrEmpty(str)) return false;
            foreach (var c in str)
            {
                if (!char.IsLetterOrDigit(c)) return false;
            }
            return true;
        }

        /// <summary>
        /// Parses str in the given culture; null, empty or unparsable text gives null.
        /// </summary>
        public static T? GetValueOrNull<T>(this string str, IFormatProvider provider) where T : struct, IParsable<T>
        {
            return T.TryParse(str, provider, out var value) ? value : null;
        }
    }
}
