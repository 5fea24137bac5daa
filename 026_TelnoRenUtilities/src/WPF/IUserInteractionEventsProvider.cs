/*
 * Declares click, keyboard focus, selection and window-load events, each raised as an Action with
 * one argument object.
 */
using System;

namespace TelnoRen.Utilities.WPF;

public interface IUserInteractionEventsProvider
{
    event Action<UserInteractionEventsProvider.ClickedEventArgs> ButtonClicked;
    event Action<UserInteractionEventsProvider.KeyboardFocusChangedEventArgs> KeyboardFocusChanged;
    /// <summary>
    /// Reuses the click argument type of ButtonClicked, so handlers can serve both.
    /// </summary>
    event Action<UserInteractionEventsProvider.ClickedEventArgs> MenuItemClicked;
    event Action<UserInteractionEventsProvider.SelectedEventArgs> SelectorSelected;
    event Action<UserInteractionEventsProvider.LoadedEventArgs> WindowLoaded;
}
