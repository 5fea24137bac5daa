/*
 * Writes a line to the interaction log for each button click, menu item click, selector selection
 * and keyboard focus change reported by an event provider. Nothing is subscribed until Start,
 * which wraps each provider event as an observable and keeps every subscription in one
 * DisposableGroup. Disposing the logger disposes that group, which detaches the handlers. Start
 * runs at most once and does nothing after Dispose.
 */
using MelraLin.WpfFramework.InteractionEvents;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Utilities;

public sealed class UserInteractionLogger : IUserInteractionLogger
{
    #region Fields
    private readonly DisposableGroup _eventHandlers;
    private readonly IUserInteractionEventsProvider _events;
    private bool _isDisposed;
    private bool _isStarted;
    #endregion //Fields

    #region Constructor
    public UserInteractionLogger(IUserInteractionEventsProvider eventProvider)
    {
        _events = eventProvider;
        _eventHandlers = new DisposableGroup();
    }
    #endregion

    #region Methods
    public void Dispose()
    {
        _isDisposed = true;
        _eventHandlers.Dispose();
    }

    public void Start()
    {
        // The flags make Start a one-time step: repeat calls would otherwise subscribe and log
        // each event again, and calls after Dispose would attach handlers after the group was
        // disposed.
        if (_isDisposed || _isStarted)
            return;

        _isStarted = true;

        // This FromEvent overload needs each provider event to be an Action<T> delegate; the add
        // lambda attaches the handler on subscription and the remove lambda detaches it on
        // disposal.
        _eventHandlers.Add(Observable.FromEvent<ClickedEventArgs>(h => _events.ButtonClicked += h, h => _events.ButtonClicked -= h).SubCatchLog(OnButtonClicked));
        _eventHandlers.Add(Observable.FromEvent<ClickedEventArgs>(h => _events.MenuItemClicked += h, h => _events.MenuItemClicked -= h).SubCatchLog(OnMenuItemClicked));
        _eventHandlers.Add(Observable.FromEvent<SelectedEventArgs>(h => _events.SelectorSelected += h, h => _events.SelectorSelected -= h).SubCatchLog(OnSelectorSelected));
        _eventHandlers.Add(Observable.FromEvent<KeyboardFocusChangedEventArgs>(h => _events.KeyboardFocusChanged += h, h => _events.KeyboardFocusChanged -= h).SubCatchLog(OnKeyboardFocusChanged));
    }

    private static void OnButtonClicked(ClickedEventArgs eventArgs)
    {
        // Produces lines shaped like Parents.Text(Name,Type).EventName; menu item clicks reuse
        // this same format.
        Log.Interaction.Info($"{eventArgs.ParentsDescription}.{eventArgs.ItemText}({eventArgs.SenderName},{eventArgs.SenderTypeName}).{eventArgs.EventName}");
    }

    private static void OnKeyboardFocusChanged(KeyboardFocusChangedEventArgs args)
    {
        Log.Interaction.Info($"Focus changed to [{args.NewFocusElement}] from [{args.OldFocusElement}].");
    }

    private static void OnMenuItemClicked(ClickedEventArgs eventArgs) => OnButtonClicked(eventArgs);

    private static void OnSelectorSelected(SelectedEventArgs eventArgs)
    {
        Log.Interaction.Info($"{eventArgs.SenderName}.{eventArgs.EventName} ({eventArgs.SenderTypeName}) in {eventArgs.ParentsDescription}. Selected: {eventArgs.SelectedObject}");
    }
    #endregion //Methods
}
