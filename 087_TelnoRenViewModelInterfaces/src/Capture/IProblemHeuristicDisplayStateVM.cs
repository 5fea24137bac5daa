/*
 * Display state of one capture problem heuristic: the heuristic itself, dismissed, expanded and
 * visible flags, and commands to dismiss, restore or toggle expansion.
 */
using System;

using TelnoRen.Model.Interfaces;

using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Capture;

public interface IProblemHeuristicDisplayStateVM : IDisposable
{
    ICaptureModelProblemHeuristic Heuristic { get; }
    bool IsDismissed { get; }
    bool IsExpanded { get; set; }
    bool IsVisible { get; }

    ICommand DismissCommand { get; }
    ICommand RestoreCommand { get; }
    ICommand ToggleExpandedCommand { get; }
}
