using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

/// <summary>
/// Represents an action button shown in the Hardware Setup overlay panel.
/// </summary>
public sealed record OverlayAction(string Text, ICommand Command, bool IsEnabled, string AutomationId);
