/*
 * Contract for a source of five user-interaction events, covering button and menu clicks, focus
 * changes, selections and window loads, each an Action with its own argument type.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;

namespace MelraLin.WpfFramework.InteractionEvents;

public interface IUserInteractionEventsProvider
{
    event Action<ClickedEventArgs> ButtonClicked;

    event Action<KeyboardFocusChangedEventArgs> KeyboardFocusChanged;

    event Action<ClickedEventArgs> MenuItemClicked;

    event Action<SelectedEventArgs> SelectorSelected;

    event Action<LoadedEventArgs> WindowLoaded;
}
