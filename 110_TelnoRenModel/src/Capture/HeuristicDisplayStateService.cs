/*
 * Keeps each heuristic's dismissed flag in the GUI settings list HeuristicDisplayStates. Every
 * change to that list is saved at once, and the heuristic id is then published on
 * DismissedStateChanged. Dismiss adds an entry when none exists. Restore only clears a flag on an
 * entry that already exists. ClearOnResolve deletes the entry, so later IsDismissed calls return
 * false until the heuristic is dismissed again. A null or empty id is ignored everywhere.
 */
using System.Reactive.Subjects;
using TelnoRen.Model.Interfaces.Capture;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.Model.Capture;

/// <summary>
/// The process-wide owner of heuristic dismissal state. Dismissal is an intent that must survive
/// across heuristic instances, detection passes and GUI sessions, so the service owns the
/// persisted record rather than any model that is recreated per detected stroke.
/// </summary>
public sealed class HeuristicDisplayStateService(ISettingsModel settingsModel) : IHeuristicDisplayStateService, IDisposable
{
    /// <summary>
    /// Subscribers get the id only after Save has run, so a handler that reads the settings sees
    /// the new state.
    /// </summary>
    private readonly Subject<string> _dismissedStateChanged = new();
    private readonly ISettingsModel _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
    private bool _isDisposed;

    public IObservable<string> DismissedStateChanged => _dismissedStateChanged;

    public bool IsDismissed(string heuristicId)
    {
        if (string.IsNullOrEmpty(heuristicId)) return false;

        // An id with no entry counts as not dismissed.
        return _settingsModel.Gui.HeuristicDisplayStates
            .FirstOrDefault(s => s.HeuristicId == heuristicId)?.IsDismissed ?? false;
    }

    public void Dismiss(string heuristicId)
    {
        if (string.IsNullOrEmpty(heuristicId)) return;

        var state = _settingsModel.Gui.HeuristicDisplayStates.FirstOrDefault(s => s.HeuristicId == heuristicId);

        if (state is not null)
        {
            // A repeated dismissal returns here, before Save and before any notification.
            if (state.IsDismissed) return;
            state.IsDismissed = true;
        }
        else
        {
            _settingsModel.Gui.HeuristicDisplayStates.Add(new HeuristicDisplayState(heuristicId, true));
        }

        _settingsModel.Gui.Save();
        _dismissedStateChanged.OnNext(heuristicId);
    }

    public void Restore(string heuristicId)
    {
        if (string.IsNullOrEmpty(heuristicId)) return;

        var state = _settingsModel.Gui.HeuristicDisplayStates.FirstOrDefault(s => s.HeuristicId == heuristicId);

        // An id that was never dismissed, or was already restored, causes no save and no
        // notification.
        if (state is null || !state.IsDismissed) return;

        state.IsDismissed = false;
        _settingsModel.Gui.Save();
        _dismissedStateChanged.OnNext(heuristicId);
    }

    public void ClearOnResolve(string heuristicId)
    {
        if (string.IsNullOrEmpty(heuristicId)) return;

        var state = _settingsModel.Gui.HeuristicDisplayStates.FirstOrDefault(s => s.HeuristicId == heuristicId);

        if (state is null) return;

        // The whole entry is removed rather than its flag cleared. This still publishes when the
        // entry was not dismissed.
        _settingsModel.Gui.HeuristicDisplayStates.Remove(state);
        _settingsModel.Gui.Save();
        _dismissedStateChanged.OnNext(heuristicId);
    }

    public void Dispose()
    {
        // Repeated calls return here, so the subject is disposed only once.
        if (_isDisposed) return;
        _dismissedStateChanged.Dispose();
        _isDisposed = true;
    }
}
