using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;

namespace MelraLin.WpfFramework.Localization;

/// <summary>
/// Provides a localized tooltip experience for UI elements that exposes keyed <see cref="System.Resources.ResourceManager"/> content.
/// </summary>
public static class LocalizedToolTip
{
    /// <summary>
    /// Identifies the <c>LocalizedToolTip.Key</c> XAML attached property.
    /// </summary>
    public static readonly DependencyProperty KeyProperty =
        DependencyProperty.RegisterAttached(
            "Key",
            typeof(string),
            typeof(LocalizedToolTip),
            new PropertyMetadata(default(string), OnKeyChanged));

    /// <summary>
    /// Keyed weakly by element, so tracking an element never keeps it alive; the CultureChanged
    /// subscription on the singleton holds it through the closure.
    /// </summary>
    private static readonly ConditionalWeakTable<FrameworkElement, HandlerBox> s_handlers = new();

    /// <summary>
    /// Reads the localization resource key associated with a dependency object.
    /// </summary>
    public static string? GetKey(DependencyObject element)
    {
        // GetValue returns the default null when no key was set.
        return (string?)element.GetValue(KeyProperty);
    }

    /// <summary>
    /// Assigns the localization resource key used to produce a tooltip for the specified element.
    /// </summary>
    public static void SetKey(DependencyObject element, string? value)
    {
        element.SetValue(KeyProperty, value);
    }

    /// <summary>
    /// Runs on every key change, including to null, and always drops the old subscription first so
    /// each element has at most one handler.
    /// </summary>
    private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Check if we are attaching to a UI element that supports tooltips
        if (d is not FrameworkElement element)
            return;

        // Cleanup existing handler
        if (s_handlers.TryGetValue(element, out var existing))
        {
            // The old handler must leave the event before the table entry goes, or it would keep
            // firing with the stale key.
            LocalizationService.Instance.CultureChanged -= existing.Handler;
            s_handlers.Remove(element);
        }

        // Null or empty removes the tooltip and the help text rather than showing an empty
        // tooltip.
        if (e.NewValue is not string key || string.IsNullOrEmpty(key))
        {
            // ClearValue also removes a ToolTip set directly on the element, not only one set by
            // this class.
            element.ClearValue(FrameworkElement.ToolTipProperty);
            AutomationProperties.SetHelpText(element, string.Empty);
            return;
        }

        // Applied once now because CultureChanged only fires on later changes.
        ApplyLocalizedValues(element, key);

        // Create and register handler
        EventHandler<CultureInfo> handler = (_, _) => ApplyLocalizedValues(element, key);
        // Add throws if the element already has an entry; the Remove above guarantees it doesn't.
        s_handlers.Add(element, new HandlerBox(handler));
        LocalizationService.Instance.CultureChanged += handler;

        // Leave the singleton event while unloaded and rejoin it when loaded again.
        element.Loaded -= OnElementLoaded;
        element.Loaded += OnElementLoaded;
        element.Unloaded -= OnElementUnloaded;
        element.Unloaded += OnElementUnloaded;
    }

    private static void OnElementUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element && s_handlers.TryGetValue(element, out var box))
            LocalizationService.Instance.CultureChanged -= box.Handler;
    }

    private static void OnElementLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement element || !s_handlers.TryGetValue(element, out var box))
            return;

        LocalizationService.Instance.CultureChanged -= box.Handler;
        LocalizationService.Instance.CultureChanged += box.Handler;
        // The culture may have changed while the element was unloaded.
        box.Handler(element, CultureInfo.CurrentUICulture);
    }

    /// <summary>
    /// Tooltip and automation help text always carry the same string, so screen readers read the
    /// translation as well.
    /// </summary>
    private static void ApplyLocalizedValues(FrameworkElement element, string key)
    {
        var localized = LocalizationService.Instance.GetString(key);
        element.ToolTip = localized;
        AutomationProperties.SetHelpText(element, localized);
    }

    /// <summary>
    /// ConditionalWeakTable needs a reference-type value; this box holds the delegate so it can be
    /// unsubscribed later.
    /// </summary>
    private sealed class HandlerBox(EventHandler<CultureInfo> handler)
    {
        public EventHandler<CultureInfo> Handler { get; } = handler;
    }
}
