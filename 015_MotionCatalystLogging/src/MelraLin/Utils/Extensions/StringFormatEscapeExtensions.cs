namespace MelraLin.Utils.Extensions;

/// <summary>
/// Makes text safe to pass as a composite format string (string.Format, Console.WriteLine with
/// arguments), where braces would otherwise be read as placeholders.
/// </summary>
public static class StringFormatEscapeExtensions
{
    /// <summary>
    /// Doubles every brace, so "a {b}" becomes "a {{b}}" and is printed back as "a {b}". Null
    /// gives null.
    /// </summary>
    public static string StringFormatEscape(this string text)
        => text?.Replace("{", "{{", StringComparison.Ordinal).Replace("}", "}}", StringComparison.Ordinal);
}
