/*
 * Validates a text holding one or more email addresses separated by a comma and a space, checking
 * each one with the base rule's regex.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class ManyEmailsValidationRule : EmailValidationRule
    {
        public bool AllowEmpty { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!(value is string text))
                return base.Validate(value, cultureInfo);
            if (string.IsNullOrEmpty(text) && AllowEmpty)
                return new ValidationResult(true, null);

            var splitStr = new string[] {", "};
            Valid = true;
            var emails = text.Split(splitStr, System.StringSplitOptions.None);
            foreach (var email in emails)
                if (!CheckWithRegex(email))
                    Valid = false;

            // Blank text ends here with no error message, whatever the check gave.
            if (string.IsNullOrWhiteSpace(text))
                return new ValidationResult(Valid, null);
            var errorMsg = emails.Length > 1 ? "Please make sure all email are correct" : "Invalid email address";
            return new ValidationResult(Valid, Valid ? null : errorMsg);
        }
    }
}
