/*
 * Turns the provider's click, menu, selection and focus events into info-level entries in the
 * interaction log. Start subscribes once, wrapping each event as an observable whose subscription
 * is kept in a CompositeDisposable; Dispose releases them all, which detaches the handlers from
 * the provider. Start does nothing after Dispose or when already started.
 */
using MotionCatalyst.Logging;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Log = MotionCatalyst.Logging.Log;

namespace TelnoRen.Utilities.WPF;

public sealed class UserInteractionLogger : IUserInteractionLogger
{
    /// <summary>
    /// Holds one subscription per provider event; disposing one removes its handler from the
    /// provider's event.
    /// </summary>
    private readonly CompositeDisposable _eventHandlers;
    private readonly IUserInteractionEventsProvider _events;
    private bool _isDisposed;

    private bool _isStarted;

    public UserInteractionLogger(IUserInteractionEventsProvider eventProvider)
    {
        _events = eventProvider;

        _eventHandlers = new CompositeDisposable();
    }

    public void Dispose()
    {
        _isDisposed = true;
        _eventHandlers.Dispose();
    }

    public void Start()
    {
        if (_isDisposed || _isStarted)
        {
            return;
        }

        _isStarted = true;

        // FromEvent attaches the handler only when subscribed, so nothing reaches the provider's
        // events until Start runs.
        _eventHandlers.Add(Observable
            .FromEvent<UserInteractionEventsProvider.ClickedEventArgs>(
                h => _events.ButtonClicked += h,
                h => _events.ButtonClicked -= h)
            .SubCatchLog(OnButtonClicked));

        _eventHandlers.Add(Observable
            .FromEvent<UserInteractionEventsProvider.ClickedEventArgs>(
                h => _events.MenuItemClicked += h,
                h => _events.MenuItemClicked -= h)
            .SubCatchLog(OnMenuItemClicked));

        _eventHandlers.Add(Observable
            .FromEvent<UserInteractionEventsProvider.SelectedEventArgs>(
                h => _events.SelectorSelected += h,
                h => _events.SelectorSelected -= h)
            .SubCatchLog(OnSelectorSelected));

        _eventHandlers.Add(Observable
            .FromEvent<UserInteractionEventsProvider.KeyboardFocusChangedEventArgs>(
                h => _events.KeyboardFocusChanged += h,
                h => _events.KeyboardFocusChanged -= h)
            .SubCatchLog(OnKeyboardFocusChanged));
    }

    private static void OnButtonClicked(UserInteractionEventsProvider.ClickedEventArgs eventArgs)
    {
        // E.g. a button with content 'Save' named saveButton in EditorWindow logs
        // 'EditorWindow.Save(saveButton,Button).Click'.
        Log.Interaction.Info($"{eventArgs.ParentsDescription}.{eventArgs.ItemText}({eventArgs.SenderName},{eventArgs.SenderTypeName}).{eventArgs.EventName}");
    }

    private static void OnKeyboardFocusChanged(UserInteractionEventsProvider.KeyboardFocusChangedEventArgs args)
    {
        // An empty previous focus appears as '[.(no element)()]' via ElementInfo.ToString.
        Log.Interaction.Info($"Focus changed to [{args.NewFocusElement}] from [{args.OldFocusElement}].");
    }

    private static void OnMenuItemClicked(UserInteractionEventsProvider.ClickedEventArgs eventArgs)
    {
        // Menu clicks use the same format as button clicks.
        OnButtonClicked(eventArgs);
    }

    private static void OnSelectorSelected(UserInteractionEventsProvider.SelectedEventArgs eventArgs)
    {
        Log.Interaction.Info($"{eventArgs.SenderName}.{eventArgs.EventName} ({eventArgs.SenderTypeName}) " +
                      $"in {eventArgs.ParentsDescription}. Selected: {eventArgs.SelectedObject}");
    }
}
