using System;
using System.Windows.Input;

namespace MelraLin.WpfFramework.Helpers;

/// <summary>
/// A word typed on the keyboard while the given modifier keys are held (letters and digits, any case).
/// </summary>
public sealed class KeyHistoryTrigger
{
    public KeyHistoryTrigger(string text, ModifierKeys modifiers = ModifierKeys.None)
    {
        if (string.IsNullOrEmpty(text))
            throw new ArgumentException("The trigger text is empty", nameof(text));
        Text = text.ToUpperInvariant();
        Modifiers = modifiers;
    }

    public string Text { get; }
    public ModifierKeys Modifiers { get; }
}
