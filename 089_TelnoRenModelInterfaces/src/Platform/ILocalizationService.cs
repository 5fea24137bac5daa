using System.Globalization;

namespace TelnoRen.Model.Interfaces.Platform;

/// <summary>
/// Avalonia-compatible localization service that can be used instead of PlatformResources.
/// Provides culture-aware localization based on the user's computer region settings.
/// </summary>
public interface ILocalizationService
{
    /// <summary>
    /// Gets the current culture information.
    /// </summary>
    CultureInfo CurrentCulture { get; }

    /// <summary>
    /// Gets the original system culture that was detected when the application started.
    /// This is useful when CurrentCulture has been set to a different culture for language changes.
    /// </summary>
    CultureInfo OriginalSystemCulture { get; }

    /// <summary>
    /// Gets the current format provider for formatting dates, numbers, etc.
    /// </summary>
    IFormatProvider CurrentFormatProvider { get; }

    /// <summary>
    /// Gets the current date/time format information.
    /// </summary>
    DateTimeFormatInfo CurrentDateTimeFormat { get; }

    /// <summary>
    /// Gets the current number format information.
    /// </summary>
    NumberFormatInfo CurrentNumberFormat { get; }

    /// <summary>
    /// Gets the available cultures.
    /// </summary>
    IReadOnlyList<CultureInfo> AvailableCultures { get; }

    /// <summary>
    /// Event raised when the culture is changed.
    /// </summary>
    event EventHandler<CultureInfo>? CultureChanged;

    /// <summary>
    /// Sets the current culture.
    /// </summary>
    /// <param name="culture">The culture to set.</param>
    void SetCulture(CultureInfo culture);

    /// <summary>
    /// Sets the current culture by name.
    /// </summary>
    /// <param name="cultureName">The culture name (e.g., "en-US", "es-ES").</param>
    void SetCulture(string cultureName);

    /// <summary>
    /// Gets a localized string for the specified key.
    /// </summary>
    /// <param name="key">The string key.</param>
    /// <returns>The localized string, or the key itself if not found.</returns>
    string GetString(string key);

    /// <summary>
    /// Gets a localized string for the specified key with fallback.
    /// </summary>
    /// <param name="key">The string key.</param>
    /// <param name="defaultValue">The default value if the key is not found.</param>
    /// <returns>The localized string or the default value.</returns>
    string GetString(string key, string defaultValue);

    /// <summary>
    /// Gets a localized string and formats it with arguments.
    /// </summary>
    /// <param name="key">The string key.</param>
    /// <param name="args">The formatting arguments.</param>
    /// <returns>The formatted localized string.</returns>
    string GetFormattedString(string key, params object[] args);

    /// <summary>
    /// Gets a localized string and formats it with arguments, with a fallback default value.
    /// </summary>
    /// <param name="key">The string key.</param>
    /// <param name="defaultValue">The default value if the key is not found.</param>
    /// <param name="args">The formatting arguments.</param>
    /// <returns>The formatted localized string or the default value.</returns>
    string GetFormattedStringOrDefault(string key, string defaultValue, params object[] args);

    /// <summary>
    /// Formats a date according to the current culture.
    /// </summary>
    /// <param name="date">The date to format.</param>
    /// <returns>The formatted date string.</returns>
    string FormatDate(DateTime date);

    /// <summary>
    /// Formats a date according to a specific format pattern.
    /// </summary>
    /// <param name="date">The date to format.</param>
    /// <param name="format">The format pattern.</param>
    /// <returns>The formatted date string.</returns>
    string FormatDate(DateTime date, string format);

    /// <summary>
    /// Formats a time according to the current culture.
    /// </summary>
    /// <param name="time">The time to format.</param>
    /// <returns>The formatted time string.</returns>
    string FormatTime(DateTime time);

    /// <summary>
    /// Formats a time according to a specific format pattern.
    /// </summary>
    /// <param name="time">The time to format.</param>
    /// <param name="format">The format pattern.</param>
    /// <returns>The formatted time string.</returns>
    string FormatTime(DateTime time, string format);

    /// <summary>
    /// Formats a date and time according to the current culture.
    /// </summary>
    /// <param name="dateTime">The date and time to format.</param>
    /// <returns>The formatted date and time string.</returns>
    string FormatDateTime(DateTime dateTime);

    /// <summary>
    /// Formats a date and time according to a specific format pattern.
    /// </summary>
    /// <param name="dateTime">The date and time to format.</param>
    /// <param name="format">The format pattern.</param>
    /// <returns>The formatted date and time string.</returns>
    string FormatDateTime(DateTime dateTime, string format);

    /// <summary>
    /// Formats a number according to the current culture.
    /// </summary>
    /// <param name="value">The number to format.</param>
    /// <returns>The formatted number string.</returns>
    string FormatNumber(double value);

    /// <summary>
    /// Formats a number with decimal places according to the current culture.
    /// </summary>
    /// <param name="value">The number to format.</param>
    /// <param name="decimalPlaces">The number of decimal places.</param>
    /// <returns>The formatted number string.</returns>
    string FormatNumber(double value, int decimalPlaces);

    /// <summary>
    /// Formats a number according to a specific format pattern.
    /// </summary>
    /// <param name="value">The number to format.</param>
    /// <param name="format">The format pattern.</param>
    /// <returns>The formatted number string.</returns>
    string FormatNumber(double value, string format);

    /// <summary>
    /// Formats a currency value according to the current culture.
    /// </summary>
    /// <param name="value">The currency value to format.</param>
    /// <returns>The formatted currency string.</returns>
    string FormatCurrency(decimal value);

    /// <summary>
    /// Formats a currency value with a specific currency symbol.
    /// </summary>
    /// <param name="value">The currency value to format.</param>
    /// <param name="currencySymbol">The currency symbol to use.</param>
    /// <returns>The formatted currency string.</returns>
    string FormatCurrency(decimal value, string currencySymbol);

    /// <summary>
    /// Formats a percentage according to the current culture.
    /// </summary>
    /// <param name="value">The percentage value (0.0 to 1.0).</param>
    /// <returns>The formatted percentage string.</returns>
    string FormatPercent(double value);

    /// <summary>
    /// Formats a percentage with decimal places according to the current culture.
    /// </summary>
    /// <param name="value">The percentage value (0.0 to 1.0).</param>
    /// <param name="decimalPlaces">The number of decimal places.</param>
    /// <returns>The formatted percentage string.</returns>
    string FormatPercent(double value, int decimalPlaces);
}
