/*
 * Describes one hotkey binding: a key plus modifiers, the action it runs, a description, and flags
 * for showing a toast, allowing key repeat and a guard checked before running. Matching compares
 * only key and modifiers, ignoring action and flags.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel
{
    internal sealed class HotkeyInfo
    {
        public readonly Action Action;
        public readonly Key Key;
        public readonly ModifierKeys Modifiers;
        public readonly bool ShowToast;
        public readonly bool CanRepeat;
        public readonly Func<bool> CanExecute;
        public string ActionDescription;

        public HotkeyInfo(Key key, string actionDescription, Action action, bool showToast = true, bool canRepeat = false, Func<bool> canExecute = null)
           : this(key, ModifierKeys.None, actionDescription, action, showToast, canRepeat, canExecute)
        {
        }


        public HotkeyInfo(Key key, ModifierKeys modifiers, string actionDescription, Action action, bool showToast = true, bool canRepeat = false, Func<bool> canExecute = null)
        {
            ActionDescription = actionDescription;
            Key = key;
            Modifiers = modifiers;
            Action = action;
            ShowToast = showToast;
            CanRepeat = canRepeat;
            // A null guard is replaced by one returning true, so CanExecute can be called without
            // a null check.
            CanExecute = canExecute ?? (() => true);
        }

        public bool Matches(HotkeyInfo other)
        {
            return Key == other.Key && Modifiers == other.Modifiers;
        }
    }
}
