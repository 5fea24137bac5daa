using System;
using System.Globalization;

namespace MelraLin.WpfFramework.Localization;

public sealed class LanguageItem
{
    public LanguageItem(CultureInfo culture)
    {
        Culture = culture ?? throw new ArgumentNullException(nameof(culture));
        // Example: a native name "español" with culture name "es-ES" gives "Español (es-ES)".
        Name = $"{CapitalizeFirst(culture.NativeName)} ({culture.Name})";
        // Example: "en-us" becomes "EN-US".
        ShortName = culture.Name.ToUpperInvariant();
    }

    /// <summary>
    ///     Capitalizes the first letter without changing the rest of the string.
    /// </summary>
    private static string CapitalizeFirst(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        // Invariant upper-casing keeps the result independent of the current UI culture.
        var c = char.ToUpperInvariant(text[0]);
        return text.Length == 1 ? c.ToString() : $"{c}{text[1..]}";
    }

    public CultureInfo Culture { get; }

    /// <summary>
    ///     Gets the display name with the language's native name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    ///     Gets the short culture name.
    /// </summary>
    public string ShortName { get; }

    /// <summary>
    /// Lets controls without a display template show the full name.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }
}
