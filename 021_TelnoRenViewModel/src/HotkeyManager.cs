/*
 * Describes keyboard shortcuts. Each HotkeyInfo binds a key plus modifiers to an action, with
 * flags for showing a toast and for allowing key repeat, and a gate that decides whether the
 * action may run. HotkeyConfig groups these entries into global, playback and capture lists that
 * it exposes read-only.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using Splat;

using TelnoRen.Model.Interfaces;

using TelnoRen.ViewModel.Interfaces;

using MotionCatalyst.Settings;

using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;
using TelnoRen.Installation.Info;
using System.Reactive.Linq;
using TelnoRen.ViewModel.Interfaces.Hardware;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils;

#endregion  // Using Statements

namespace TelnoRen.ViewModel;

internal sealed class HotkeyConfig
{
    public HotkeyConfig(IList<HotkeyInfo> global, IList<HotkeyInfo> playback, IList<HotkeyInfo> capture)
    {
        // ReadOnlyCollection wraps the given list instead of copying it, so changes made through
        // the caller's original list remain visible here.
        Global = new ReadOnlyCollection<HotkeyInfo>(global);
        Playback = new ReadOnlyCollection<HotkeyInfo>(playback);
        Capture = new ReadOnlyCollection<HotkeyInfo>(capture);
    }

    public IReadOnlyCollection<HotkeyInfo> Global { get; }
    public IReadOnlyCollection<HotkeyInfo> Playback { get; }
    public IReadOnlyCollection<HotkeyInfo> Capture { get; }
}

internal sealed class HotkeyInfo
{
    public readonly Action Action;
    public readonly Key Key;
    public readonly ModifierKeys Modifiers;
    public readonly bool ShowToast;
    public readonly bool CanRepeat;
    public readonly Func<bool> CanExecute;

    /// <summary>
    /// Unlike the other fields, the description can be changed after construction.
    /// </summary>
    public string ActionDescription;

    /// <summary>
    /// Convenience overload for a key pressed with no modifiers.
    /// </summary>
    public HotkeyInfo(Key key, string actionDescription, Action action, bool showToast = true, bool canRepeat = false,
        Func<bool> canExecute = null) : this(key, ModifierKeys.None, actionDescription, action, showToast, canRepeat, canExecute)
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
        // A null gate is replaced by one that always returns true, so callers can invoke
        // CanExecute without a null check.
        CanExecute = canExecute ?? (() => true);
    }

    public bool Matches(HotkeyInfo other)
    {
        // Only the key and modifiers are compared. Two entries bound to Ctrl+S therefore match
        // even if their actions, descriptions or flags differ.
        return Key == other.Key && Modifiers == other.Modifiers;
    }
}
