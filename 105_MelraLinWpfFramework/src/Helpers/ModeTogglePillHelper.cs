using System.Windows;

namespace MelraLin.WpfFramework.Helpers;

/// <summary>
/// Marks a button as the active member of an exclusive-mode pill group.
/// </summary>
public static class ModeTogglePillHelper
{
    /// <summary>
    /// Only a flag for styles and triggers; nothing here enforces that a single member of a group
    /// is selected.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.RegisterAttached(
            "IsSelected",
            typeof(bool),
            typeof(ModeTogglePillHelper),
            new PropertyMetadata(false));

    public static bool GetIsSelected(DependencyObject element) =>
        (bool)element.GetValue(IsSelectedProperty);

    public static void SetIsSelected(DependencyObject element, bool value) =>
        element.SetValue(IsSelectedProperty, value);
}
