/*
 * Summary of dismissed capture warnings: a count, a has-any flag, an expandable list of dismissed
 * heuristic states, and commands to toggle expansion or restore all; disposable.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Capture;

public interface IDismissedWarningsSummaryVM : IDisposable
{
    int DismissedCount { get; }
    bool HasDismissedWarnings { get; }
    bool IsExpanded { get; set; }
    ReadOnlyObservableCollection<IProblemHeuristicDisplayStateVM> DismissedHeuristics { get; }

    ICommand ToggleExpandedCommand { get; }
    ICommand RestoreAllCommand { get; }
}
