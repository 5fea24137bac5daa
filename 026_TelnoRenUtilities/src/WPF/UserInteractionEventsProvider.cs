/*
 * Watches the whole WPF application for button and menu-item clicks, window loads and keyboard
 * focus changes by registering class handlers once in the constructor, and republishes each as a
 * plain immutable event-args object through its own events. Each handler filters the sender,
 * builds a description from the element's name, its type and its nearest Window and UserControl
 * ancestors found by walking the visual tree, stamps the local time and raises the matching event.
 * Exceptions from building the description or from subscribers are logged rather than propagated
 * into WPF's event routing.
 */
using MotionCatalyst.Logging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Log = MotionCatalyst.Logging.Log;

namespace TelnoRen.Utilities.WPF;

public sealed class UserInteractionEventsProvider : IUserInteractionEventsProvider
{
    /// <summary>
    /// Class handlers run for every instance of the registered type in the application, so no
    /// per-element subscription is needed, and WPF offers no way to unregister them.
    /// </summary>
    public UserInteractionEventsProvider()
    {
        EventManager.RegisterClassHandler(typeof(ButtonBase), ButtonBase.ClickEvent,
            new RoutedEventHandler(HandleButtonClicked));

        EventManager.RegisterClassHandler(typeof(MenuItem), MenuItem.ClickEvent,
            new RoutedEventHandler(HandleMenuItemClicked));

        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
            new RoutedEventHandler(HandleWindowLoaded));

        // GotKeyboardFocus bubbles, so this handler also fires for each UIElement ancestor of the
        // focused element; the handler filters those out.
        EventManager.RegisterClassHandler(typeof(UIElement), UIElement.GotKeyboardFocusEvent,
            new KeyboardFocusChangedEventHandler(HandleKeyboardFocusChanged));
    }

    public event Action<ClickedEventArgs>? ButtonClicked;

    public event Action<ClickedEventArgs>? MenuItemClicked;

    public event Action<SelectedEventArgs>? SelectorSelected;

    public event Action<LoadedEventArgs>? WindowLoaded;

    public event Action<KeyboardFocusChangedEventArgs>? KeyboardFocusChanged;

    /// <summary>
    /// Walks up the visual tree recursively and returns the nearest ancestor of type T, never the
    /// item itself; returns null at the root or when the current item is not a Visual.
    /// </summary>
    private static T? FindParent<T>(DependencyObject? item)
        where T : class
    {
        //check if this item is a Visual (or Visual3D)
        if (item is not Visual)
        {
            return null;
        }
        //retrieve parent
        var parent = VisualTreeHelper.GetParent(item);
        //check if the parent matches the type we're looking for
        if (parent == null)
        {
            return null;
        }
        if (parent is T castedParent)
        {
            return castedParent;
        }
        return FindParent<T>(parent);
    }

    /// <summary>
    /// A null element, e.g. when there was no previous focus, yields a placeholder whose ToString
    /// is '.(no element)()'; otherwise Element is set only for framework input elements and the
    /// name falls back to '&lt;no name&gt;'.
    /// </summary>
    private static ElementInfo GetElementInfo(IInputElement? e)
    {
        if (e == null)
        {
            return new ElementInfo("(no element)", "", "", null);
        }

        var frameworkElement = e as IFrameworkInputElement;

        var controlName = e.GetType().Name;
        var name = GetElementName(e as IFrameworkInputElement);
        var parentsDescription = GetParentsDescription(e);

        return new ElementInfo(name, parentsDescription, controlName, frameworkElement);
    }

    private static string GetElementName(IFrameworkInputElement? element)
    {
        return string.IsNullOrEmpty(element?.Name) ? "<no name>" : element.Name;
    }

    /// <summary>
    /// Combines the type names of the nearest Window and nearest UserControl: inside a
    /// SettingsPanel control in an EditorWindow this gives 'EditorWindow.SettingsPanel'; with only
    /// one found, just that name; with neither, '&lt;no parent&gt;'. User controls further out than
    /// the nearest are not included.
    /// </summary>
    private static string GetParentsDescription(object sender)
    {
        Window? parentWindow = FindParent<Window>(sender as DependencyObject);
        UserControl? parentUserControl = FindParent<UserControl>(sender as DependencyObject);

        return
            parentWindow == null && parentUserControl == null
                ? "<no parent>"
                : parentWindow != null && parentUserControl != null
                ? $"{parentWindow.GetType().Name}.{parentUserControl.GetType().Name}"
                : parentWindow != null
                ? $"{parentWindow.GetType().Name}"
                : $"{parentUserControl!.GetType().Name}";
    }

    private void HandleButtonClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is not ButtonBase button)
            {
                return;
            }

            var parentsDescription = GetParentsDescription(button);

            // ItemText uses Content only when it is a string, else a string ToolTip, else '<no
            // content>'; an image button with a tooltip thus reports the tooltip.
            var eventArgs = new ClickedEventArgs(
                DateTime.Now,
                e.RoutedEvent.Name,
                GetElementName(button),
                button.GetType().Name,
                button.Content as string ?? button.ToolTip as string ?? "<no content>",
                parentsDescription);

            ButtonClicked?.Invoke(eventArgs);
        }
        catch (Exception ex)
        {
            // This also covers exceptions from ButtonClicked subscribers, since they run
            // synchronously inside the try.
            Log.General.Error(ex, "");
        }
    }

    private void HandleKeyboardFocusChanged(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        try
        {
            // Only the element that actually received focus reports; ancestors reached by bubbling
            // are skipped, so one focus change produces one event.
            if (sender != e.OriginalSource)
            {
                return;
            }
            if (sender is not IFrameworkInputElement)
            {
                return;
            }

            var time = DateTime.Now;
            var eventName = e.RoutedEvent.Name;

            // NewFocus and OldFocus are described independently, so either may be null and get the
            // placeholder.
            var newFocus = GetElementInfo(e.NewFocus);
            var oldFocus = GetElementInfo(e.OldFocus);

            var eventArgs = new KeyboardFocusChangedEventArgs(eventName, newFocus, oldFocus, time);

            KeyboardFocusChanged?.Invoke(eventArgs);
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
            // Click bubbles from a submenu item through its parent MenuItems, each of which
            // reaches this class handler; only the clicked item itself passes.
            if (sender != e.OriginalSource)
            {
                return;
            }

            if (sender is not MenuItem menuItem)
            {
                return;
            }

#pragma warning disable CS8600, CA1304
            var parentsDescription = GetParentsDescription(menuItem);
            // The parent MenuItem's Header is appended only when that parent has a Name, e.g.
            // 'MainWindow' becomes 'MainWindow.File' for a parent named fileMenu with header
            // 'File'.
            MenuItem parentMenuItem = FindParent<MenuItem>(menuItem);
            if (!string.IsNullOrEmpty(parentMenuItem?.Name))
            {
                parentsDescription += $".{parentMenuItem.Header}";
            }

            var eventArgs = new ClickedEventArgs(
                DateTime.Now,
                e.RoutedEvent.Name,
                GetElementName(menuItem),
                menuItem.GetType().Name,
                menuItem.Header as string ?? menuItem.ToolTip as string ?? "<no label>",
                parentsDescription);
#pragma warning restore CS8600, CA1304

            MenuItemClicked?.Invoke(eventArgs);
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
            if (sender is not Window window)
            {
                return;
            }

            var eventArgs = new LoadedEventArgs(
                DateTime.Now,
                e.RoutedEvent.Name,
                GetElementName(window),
                window.GetType().Name,
                window.Title);

            WindowLoaded?.Invoke(eventArgs);
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, "");
        }
    }

    /// <summary>
    /// Immutable snapshot shared by button and menu-item clicks; ItemText holds the content, header
    /// or tooltip text, or a fallback marker.
    /// </summary>
    public sealed class ClickedEventArgs
    {
        public readonly string EventName;
        public readonly string ItemText;
        public readonly string ParentsDescription;
        public readonly string SenderName;
        public readonly string SenderTypeName;
        public readonly DateTime Time;

        public ClickedEventArgs(
            DateTime time,
            string eventName,
            string senderName,
            string senderTypeName,
            string itemText,
            string parentsDescription)
        {
            Time = time;
            EventName = eventName;
            SenderName = senderName;
            SenderTypeName = senderTypeName;
            ItemText = itemText;
            ParentsDescription = parentsDescription;
        }
    }

    /// <summary>
    /// Describes one focus endpoint; Element keeps a live reference to the element, unlike the
    /// other fields, which are text captured when the event was raised.
    /// </summary>
    public sealed class ElementInfo
    {
        public readonly IFrameworkInputElement? Element;
        public readonly string Name;
        public readonly string ParentsDescription;
        public readonly string Type;

        public ElementInfo(
            string name,
            string parentsDescription,
            string type,
            IFrameworkInputElement? element)
        {
            Name = name;
            ParentsDescription = parentsDescription;
            Type = type;
            Element = element;
        }

        public override string ToString()
        {
            // For example 'EditorWindow.nameBox(TextBox)'; an element with no parents gives '<no
            // parent>.<no name>(Border)'.
            return $"{ParentsDescription}.{Name}({Type})";
        }
    }

    /// <summary>
    /// Pairs the newly and previously focused elements with the event name and the local time of
    /// the change.
    /// </summary>
    public sealed class KeyboardFocusChangedEventArgs
    {
        public readonly string EventName;
        public readonly ElementInfo NewFocusElement;
        public readonly ElementInfo OldFocusElement;

        public readonly DateTime Time;

        public KeyboardFocusChangedEventArgs(string eventName, ElementInfo newFocusElement,
            ElementInfo oldFocusElement, DateTime time)
        {
            EventName = eventName;
            NewFocusElement = newFocusElement;
            OldFocusElement = oldFocusElement;
            Time = time;
        }
    }

    /// <summary>
    /// Snapshot of a window at its Loaded event, including its Title.
    /// </summary>
    public sealed class LoadedEventArgs
    {
        public readonly string EventName;
        public readonly string SenderName;
        public readonly string SenderTypeName;
        public readonly DateTime Time;
        public readonly string Title;

        public LoadedEventArgs(
            DateTime time,
            string eventName,
            string senderName,
            string senderTypeName,
            string title)
        {
            Time = time;
            EventName = eventName;
            SenderName = senderName;
            SenderTypeName = senderTypeName;
            Title = title;
        }
    }

    /// <summary>
    /// Carries the selected object itself rather than text, so its description depends on that
    /// object's ToString when logged.
    /// </summary>
    public class SelectedEventArgs
    {
        public readonly string EventName;
        public readonly string ParentsDescription;
        public readonly object SelectedObject;
        public readonly string SenderName;
        public readonly string SenderTypeName;
        public readonly DateTime Time;

        public SelectedEventArgs(
            DateTime time,
            string eventName,
            string senderName,
            string senderTypeName,
            string parentsDescription,
            object selectedObject)
        {
            Time = time;
            EventName = eventName;
            SenderName = senderName;
            SenderTypeName = senderTypeName;
            ParentsDescription = parentsDescription;
            SelectedObject = selectedObject;
        }
    }
}
