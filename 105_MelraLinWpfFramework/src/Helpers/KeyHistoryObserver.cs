/*
 * Watches one element's PreviewKeyDown and keeps the last 64 letters and digits typed under one
 * set of modifier keys. It runs each registered handler whose trigger text ends that history while
 * the same modifiers are held. A change of modifiers starts the history afresh, and a match clears
 * it so the same keystrokes do not fire again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace MelraLin.WpfFramework.Helpers;

/// <summary>
/// Remembers the letters and digits last pressed on an element (its PreviewKeyDown) and runs a handler
/// when they end with a trigger's text typed with the trigger's modifier keys held.
/// </summary>
public sealed class KeyHistoryObserver
{
    private const int MaxHistory = 64;

    private readonly List<(KeyHistoryTrigger Trigger, Action Action)> _handlers = new();
    private readonly StringBuilder _history = new();
    private ModifierKeys _historyModifiers;

    public KeyHistoryObserver(UIElement element)
    {
        if (element == null)
            throw new ArgumentNullException(nameof(element));
        element.PreviewKeyDown += OnPreviewKeyDown;
    }

    /// <summary>Registers the handler; disposing the result removes it.</summary>
    public IDisposable AddKeyHistoryHandler(KeyHistoryTrigger trigger, Action action)
    {
        var entry = (trigger ?? throw new ArgumentNullException(nameof(trigger)),
                     action ?? throw new ArgumentNullException(nameof(action)));
        _handlers.Add(entry);
        return new Registration(() => _handlers.Remove(entry));
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // While Alt is held, a key arrives as Key.System with the real key in SystemKey, so Alt
        // chords are still read as letters.
        Key key = e.Key == Key.System ? e.SystemKey : e.Key;
        char? c = ToChar(key);
        if (c == null)
            return; // modifier keys and others neither add to nor clear the history

        ModifierKeys modifiers = Keyboard.Modifiers;
        // For example, "AB" typed without modifiers followed by Ctrl+C leaves the history as "C".
        // A trigger's letters must all be typed under the same modifiers.
        if (modifiers != _historyModifiers)
        {
            _history.Clear();
            _historyModifiers = modifiers;
        }
        _history.Append(c.Value);
        // The oldest characters are dropped, so a trigger longer than 64 characters can never
        // match.
        if (_history.Length > MaxHistory)
            _history.Remove(0, _history.Length - MaxHistory);

        string typed = _history.ToString();
        // A snapshot is iterated, so a handler that disposes a registration does not disturb the
        // loop. Other triggers in this pass still test the unchanged typed string.
        foreach (var (trigger, action) in _handlers.ToArray())
        {
            if (trigger.Modifiers == modifiers && typed.EndsWith(trigger.Text, StringComparison.Ordinal))
            {
                _history.Clear();
                action();
            }
        }
    }

    private static char? ToChar(Key key)
    {
        if (key >= Key.A && key <= Key.Z)
            return (char)('A' + (key - Key.A));
        if (key >= Key.D0 && key <= Key.D9)
            return (char)('0' + (key - Key.D0));
        if (key >= Key.NumPad0 && key <= Key.NumPad9)
            return (char)('0' + (key - Key.NumPad0));
        return null;
    }

    private sealed class Registration : IDisposable
    {
        private Action _dispose;
        public Registration(Action dispose) => _dispose = dispose;
        public void Dispose()
        {
            _dispose?.Invoke();
            _dispose = null;
        }
    }
}
