/*
 * Declares four boolean attached flags: clock, window icon, help and sound. All default to false
 * and are meant for CustomWindow, which the designer attribute uses to limit where they are
 * offered.
 */
using MelraLin.WpfFramework.Controls;
using System.Windows;


namespace MotionCatalyst.Present.Resources.Styles;

/// <summary>
/// Provides attached properties for display customization
/// </summary>
public static class WindowProperties
{
    /// <summary>
    /// The default false means a window shows none of these extras unless it opts in.
    /// </summary>
    public static readonly DependencyProperty ShowClockProperty =
        DependencyProperty.RegisterAttached(
            "ShowClock",
            typeof(bool),
            typeof(WindowProperties),
            new PropertyMetadata(false));

    public static readonly DependencyProperty ShowWindowIconProperty =
        DependencyProperty.RegisterAttached(
            "ShowWindowIcon",
            typeof(bool),
            typeof(WindowProperties),
            new PropertyMetadata(false));

    public static readonly DependencyProperty ShowHelpProperty =
        DependencyProperty.RegisterAttached(
            "ShowHelp",
            typeof(bool),
            typeof(WindowProperties),
            new PropertyMetadata(false));

    public static readonly DependencyProperty ShowSoundProperty =
        DependencyProperty.RegisterAttached(
            "ShowSound",
            typeof(bool),
            typeof(WindowProperties),
            new PropertyMetadata(false));

    /// <summary>
    /// This attribute only controls where the designer lists the property. The parameter type is
    /// what restricts callers to CustomWindow.
    /// </summary>
    [AttachedPropertyBrowsableForType(typeof(CustomWindow))]
    public static void SetShowClock(CustomWindow element, bool value) =>
        element.SetValue(ShowClockProperty, value);

    [AttachedPropertyBrowsableForType(typeof(CustomWindow))]
    public static bool GetShowClock(CustomWindow element) =>
        (bool)(element.GetValue(ShowClockProperty) ?? false);

    /// <summary>
    /// Unlike the other flags, ShowWindowIcon's accessors accept any UIElement, so code can set or
    /// read it on elements other than CustomWindow.
    /// </summary>
    [AttachedPropertyBrowsableForType(typeof(CustomWindow))]
    public static void SetShowWindowIcon(UIElement element, bool value) =>
        element.SetValue(ShowWindowIconProperty, value);

    [AttachedPropertyBrowsableForType(typeof(CustomWindow))]
    public static bool GetShowWindowIcon(UIElement element) =>
        (bool)(element.GetValue(ShowWindowIconProperty) ?? false);

    [AttachedPropertyBrowsableForType(typeof(CustomWindow))]
    public static void SetShowHelp(CustomWindow element, bool value) =>
        element.SetValue(ShowHelpProperty, value);

    [AttachedPropertyBrowsableForType(typeof(CustomWindow))]
    public static bool GetShowHelp(CustomWindow element) =>
        (bool)(element.GetValue(ShowHelpProperty) ?? false);

    [AttachedPropertyBrowsableForType(typeof(CustomWindow))]
    public static void SetShowSound(CustomWindow element, bool value) =>
        element.SetValue(ShowSoundProperty, value);

    [AttachedPropertyBrowsableForType(typeof(CustomWindow))]
    public static bool GetShowSound(CustomWindow element) =>
        (bool)(element.GetValue(ShowSoundProperty) ?? false);
}
