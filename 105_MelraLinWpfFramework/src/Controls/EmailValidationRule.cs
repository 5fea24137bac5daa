/*
 * Validates WPF binding input as an email address by matching one case-insensitive regex that must
 * cover the whole string.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Controls;

public class EmailValidationRule : ValidationRule
{
    /// <summary>
    /// Holds the outcome of the most recent Validate call. Whitespace or non-string input sets it
    /// to false.
    /// </summary>
    protected bool Valid;
    /// <summary>
    /// Local part in dot-separated runs of allowed symbols, then @, then dot-separated domain
    /// labels that begin and end with a letter or digit.
    /// </summary>
    private const string Pattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";

    public static bool CheckWithRegex(string email)
    {
        // A match that runs past 250 ms throws RegexMatchTimeoutException instead of returning
        // false.
        return Regex.IsMatch(email, Pattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        if (!string.IsNullOrWhiteSpace(value as string))
        {
            Valid = CheckWithRegex(value as string);
        }
        else
        {
            Valid = false;
        }

        return new ValidationResult(Valid, Valid ? null : "Invalid email address");
    }
}
