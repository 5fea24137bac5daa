/*
 * Treats null, empty, whitespace-only or non-string input as valid, because the cast yields null;
 * anything else goes to the base email check.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Controls;

public class EmailValidationRuleAllowEmpty : EmailValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        if (string.IsNullOrWhiteSpace(value as string))
        {
            return new ValidationResult(true, null);
        }

        return base.Validate(value, cultureInfo);
    }
}
