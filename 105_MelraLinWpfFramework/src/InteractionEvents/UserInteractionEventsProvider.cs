/*
 * Turns WPF routed events into this provider's own events. The constructor registers
 * application-wide class handlers for button clicks, menu item clicks, window Loaded and keyboard
 * focus gain. Each handler reads the sender's name, type and text, and describes its enclosing
 * Window and UserControl by walking the visual tree. It stamps the result with DateTime.Now and
 * raises the matching event. Any exception, including one thrown by a subscriber, is logged and
 * swallowed so the UI event continues routing.
 */
using MelraLin.WpfFramework.Localization;
using MotionCatalyst.Logging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MelraLin.WpfFramework.InteractionEvents
{
  /// <summary>
  /// Provides implementation of IUserInteractionEvents that manually collects
  /// all WPF events that represent user interactions with the app
  /// </summary>
  public sealed class UserInteractionEventsProvider : IUserInteractionEventsProvider
  {
    public UserInteractionEventsProvider()
    {
      // Class handlers are never unregistered, so the provider stays referenced and keeps
      // receiving these events for the rest of the app's life. Constructing it twice registers
      // every handler twice.
      EventManager.RegisterClassHandler(typeof(ButtonBase), ButtonBase.ClickEvent, new RoutedEventHandler(HandleButtonClicked));

      EventManager.RegisterClassHandler(typeof(MenuItem), MenuItem.ClickEvent, new RoutedEventHandler(HandleMenuItemClicked));

      EventManager.RegisterClassHandler(typeof(Window), Window.LoadedEvent, new RoutedEventHandler(HandleWindowLoaded));

      // Track keyboard focus changes (combines GotKeyboardFocus and LostKeyboardFocus into one event)
      EventManager.RegisterClassHandler(typeof(UIElement), UIElement.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(HandleKeyboardFocusChanged));
    }

    /// <inheritdoc/>
    public event Action<ClickedEventArgs>? ButtonClicked;

    /// <inheritdoc/>
    public event Action<ClickedEventArgs>? MenuItemClicked;

    /// <inheritdoc/>
    public event Action<SelectedEventArgs>? SelectorSelected;

    /// <inheritdoc/>
    public event Action<LoadedEventArgs>? WindowLoaded;

    /// <inheritdoc/>
    public event Action<KeyboardFocusChangedEventArgs>? KeyboardFocusChanged;

    /// <summary>
    /// Returns the nearest visual ancestor of type T, never the item itself. It returns null when
    /// the item is not a Visual or the root is reached.
    /// </summary>
    private static T? FindParent<T>(DependencyObject? item) where T : class
    {
      if (item is not Visual)
        return null;

      var parent = VisualTreeHelper.GetParent(item);

      if (parent is null)
        return null;

      if (parent is T)
        return parent as T;
      else
        return FindParent<T>(parent);
    }

    private static ElementInfo GetElementInfo(IInputElement? e)
    {
      // Focus can move from or to nothing, so a null element gets a placeholder with an empty type
      // and parents.
      if (e is null)
        return new ElementInfo("(no element)", "", "", null);

      var feSources = e as IFrameworkInputElement;
      var source = e.GetType().Name;
      var senderName = GetElementName(e as IFrameworkInputElement);
      var senderParents = GetParentsDescription(e);
      return new ElementInfo(senderName, senderParents, source, feSources);
    }

    private static string GetElementName(IFrameworkInputElement? element)
    {
      if (!string.IsNullOrEmpty(element?.Name))
        return element.Name;

      return "<no name>";
    }

    /// <summary>
    /// The nearest Window and UserControl are found independently. For example, a button in
    /// SettingsView inside MainWindow gives "MainWindow.SettingsView".
    /// </summary>
    private static string GetParentsDescription(object sender)
    {
      var window = FindParent<Window>(sender as DependencyObject);
      var uc = FindParent<UserControl>(sender as DependencyObject);
      if (window == null && uc == null)
        return "<no parent>";
      if (window != null && uc != null)
        return window.GetType().Name + "." + uc.GetType().Name;
      if (window != null)
        return window.GetType().Name;

      return uc!.GetType().Name;
    }

    private void HandleButtonClicked(object sender, RoutedEventArgs e)
    {
      try
      {
        if (sender is not ButtonBase sources)
          return;

        var senderParents = GetParentsDescription(sources);
        var time = DateTime.Now;
        var eventName = e.RoutedEvent.Name;
        var senderTypeName = sources.GetType().Name;
        var senderName = GetElementName(sources);
        // Non-string content, such as an image, falls through to a string tooltip, then to "<no
        // content>".
        var itemText = sources.Content as string ?? sources.ToolTip as string ?? "<no content>";

        ButtonClicked?.Invoke(new ClickedEventArgs(time, eventName, senderName, senderTypeName, itemText, senderParents));
      }
      catch(Exception ex) 
      {
        // Logged with an empty message so that a failure here never breaks the click itself.
        Log.General.Error(ex, "");
      }
    }

    private void HandleKeyboardFocusChanged(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
      try
      {
        // Process the event only when the sender is the original source (i.e., the element that initially received the event)
        // This prevents us from processing the same event multiple times as it bubbles up the visual tree
        if (sender != e.OriginalSource)
          return;

        // Only process if the sender is a FrameworkElement
        if (sender is not IFrameworkInputElement)
          return;

        var time = DateTime.Now;
        var eventName = e.RoutedEvent.Name;
        var newFocus = e.NewFocus;
        var oldFocus = e.OldFocus;

        // OldFocus is null when focus enters from outside any element, which yields the "(no
        // element)" snapshot.
        KeyboardFocusChanged?.Invoke(new KeyboardFocusChangedEventArgs(eventName, GetElementInfo(newFocus), GetElementInfo(oldFocus), time));
      }
      catch (Exception ex)
      {
        Log.General.Error(ex, "");
      }
    }
    private void HandleMenuItemClicked(object sender, RoutedEventArgs e)
    {
      try
      {
        // A Click raised by a nested item bubbles through its parent MenuItems. Without this
        // check, each ancestor would be reported as clicked too.
        if (sender != e.OriginalSource)
          return;

        var item = sender as MenuItem;
        if (item is null)
          return;

        var senderParents = GetParentsDescription(item);
        // If the nearest MenuItem ancestor has a Name, its Header is appended. For example,
        // "MainWindow" becomes "MainWindow.File".
        var mainMenuItem = FindParent<MenuItem>(item);
        if (!string.IsNullOrEmpty(mainMenuItem?.Name))
          senderParents += "." + mainMenuItem.Header?.ToString();

        var time = DateTime.Now;
        var eventName = e.RoutedEvent.Name;
        var senderTypeName = item.GetType().Name;
        var senderName = GetElementName(item);
        // A non-string Header falls back to a string tooltip, then to "<no label>".
        var itemText = item.Header as string ?? item.ToolTip as string ?? "<no label>";

        MenuItemClicked?.Invoke(new ClickedEventArgs(time, eventName, senderName, senderTypeName, itemText, senderParents));
      }
      catch (Exception ex)
      {
        Log.General.Error(ex, "");
      }
    }

    private void HandleWindowLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        if (sender is not Window sources)
          return;

        var time = DateTime.Now;
        var eventName = e.RoutedEvent.Name;
        var senderTypeName = sources.GetType().Name;
        var senderName = GetElementName(sources);

        // Title is passed as the window holds it when Loaded fires.
        WindowLoaded?.Invoke(new LoadedEventArgs(time, eventName, senderName, senderTypeName, sources.Title));
      }
      catch (Exception ex)
      {
        Log.General.Error(ex, "");
      }
    }
  }
}
