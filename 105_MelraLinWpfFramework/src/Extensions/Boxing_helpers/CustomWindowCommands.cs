using System.Windows.Input;

namespace MelraLin.WpfFramework.Extensions.Boxing_helpers;

/// <summary>
/// The caption-button commands of CustomWindow; the window binds each to its action.
/// </summary>
public static class CustomWindowCommands
{
    public static RoutedUICommand ToggleFullscreen { get; } = new("Toggle fullscreen", nameof(ToggleFullscreen), typeof(CustomWindowCommands));
    public static RoutedUICommand Minimize { get; } = new("Minimize", nameof(Minimize), typeof(CustomWindowCommands));
    public static RoutedUICommand Maximize { get; } = new("Maximize", nameof(Maximize), typeof(CustomWindowCommands));
    public static RoutedUICommand Restore { get; } = new("Restore", nameof(Restore), typeof(CustomWindowCommands));
    public static RoutedUICommand Close { get; } = new("Close", nameof(Close), typeof(CustomWindowCommands));
    public static RoutedUICommand Hide { get; } = new("Hide", nameof(Hide), typeof(CustomWindowCommands));
}
