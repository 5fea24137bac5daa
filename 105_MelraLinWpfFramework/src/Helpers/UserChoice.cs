/*
 * Pairs checkbox text with an action that receives the checkbox's nullable checked state. The
 * public constructor rejects blank text and a null action, while the private parameterless one
 * leaves both properties null.
 */
using System;

namespace MelraLin.WpfFramework.Helpers;

public sealed class UserChoice
{
    public UserChoice(string checkboxContent, Action<bool?> checkboxAction)
    {
        // Null, empty and whitespace-only text all throw here.
        if (string.IsNullOrWhiteSpace(checkboxContent))
        {
            throw new ArgumentException("The string is empty or is just whitespace",
                nameof(checkboxContent));
        }

        CheckboxContent = checkboxContent;
        CheckboxAction = checkboxAction
                         ?? throw new ArgumentNullException(nameof(checkboxAction));
    }

    public string CheckboxContent { get; } = null!;
    public Action<bool?> CheckboxAction { get; } = null!;

    private UserChoice()
    {
    }
}
