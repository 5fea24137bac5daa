namespace TelnoRen.Installation.DuplicatedDependencies
{
    public static class StringExtensions
    {

        /// <param name="s">String to evaluate for null or whitespace conditions.</param>
        /// <returns>Returns null or the string itself.</returns>
        public static string? NullIfWhitespace(this string? s)
        {
            // Whitespace-only input such as "  " also becomes null, so callers can use ?? to apply
            // a default.
            return string.IsNullOrWhiteSpace(s) ? null : s;
        }
    }

}
