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
    }
}
