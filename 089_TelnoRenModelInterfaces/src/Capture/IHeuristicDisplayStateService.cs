namespace TelnoRen.Model.Interfaces.Capture;

/// <summary>
/// Session-scoped dismissal state for heuristics.
/// Tracks which heuristics the user has explicitly dismissed (hidden) in the current session.
/// Resets on session change.
/// </summary>
public interface IHeuristicDisplayStateService
{
    /// <summary>
    /// Every method takes a heuristic ID; state lasts for the current session only.
    /// </summary>
    bool IsDismissed(string heuristicId);
    void Dismiss(string heuristicId);
    void Restore(string heuristicId);
    /// <summary>
    /// Clears any dismissal once the heuristic no longer applies, so it can show again if it
    /// recurs.
    /// </summary>
    void ClearOnResolve(string heuristicId);
    /// <summary>
    /// Emits the ID of each heuristic whose dismissal state changed.
    /// </summary>
    IObservable<string> DismissedStateChanged { get; }
}
