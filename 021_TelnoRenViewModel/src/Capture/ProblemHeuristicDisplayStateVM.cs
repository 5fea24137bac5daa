using System;
using System.Reactive.Linq;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Capture;

namespace TelnoRen.ViewModel.Capture;

/// <summary>
/// VM wrapping a heuristic with dismiss/restore/expand state. Subscribes to
/// DismissedStateChanged service events so dismissal/restore survives across instances
/// of this VM.
/// </summary>
public sealed class ProblemHeuristicDisplayStateVM : ReactiveObject, IProblemHeuristicDisplayStateVM
{
    /// <summary>
    /// Shared store of dismissal per heuristic id; this VM never holds dismissal state of its own
    /// beyond a cached copy.
    /// </summary>
    private readonly IHeuristicDisplayStateService _displayStateService;
    private readonly DisposableGroup _disposables = new();
    private bool _isDismissed;
    private bool _isExpanded;
    private bool _isDisposed;

    /// <summary>
    /// Both arguments are required; the stored dismissal is read once here and then kept in step
    /// through service events.
    /// </summary>
    public ProblemHeuristicDisplayStateVM(
        ICaptureModelProblemHeuristic heuristic,
        IHeuristicDisplayStateService displayStateService)
    {
        ArgumentNullException.ThrowIfNull(heuristic);
        ArgumentNullException.ThrowIfNull(displayStateService);

        Heuristic = heuristic;
        _displayStateService = displayStateService;
        // Seed from service so this instance reflects the stored dismissal.
        _isDismissed = displayStateService.IsDismissed(heuristic.HeuristicId);

        DismissCommand = ReactiveCommand.Create(Dismiss);
        RestoreCommand = ReactiveCommand.Create(Restore);
        ToggleExpandedCommand = ReactiveCommand.Create(ToggleExpanded);

        // Service event: any other instance dismissed/restored this heuristic.
        displayStateService.DismissedStateChanged
            .Where(id => id == heuristic.HeuristicId)
            .Subscribe(_ => IsDismissed = displayStateService.IsDismissed(heuristic.HeuristicId))
            .AddTo(_disposables);

        // Model event: the heuristic resolved. Clear the service-side flag so the next
        // occurrence surfaces again.
        heuristic.WhenAnyValue(h => h.IsProblemDetected)
            .Where(detected => !detected && _isDismissed)
            .Subscribe(_ => displayStateService.ClearOnResolve(heuristic.HeuristicId))
            .AddTo(_disposables);

        heuristic.WhenAnyValue(h => h.IsProblemDetected)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(IsVisible)))
            .AddTo(_disposables);
    }

    public ICaptureModelProblemHeuristic Heuristic { get; }

    public bool IsDismissed
    {
        get => _isDismissed;
        private set
        {
            this.RaiseAndSetIfChanged(ref _isDismissed, value);
            // IsVisible is computed from IsDismissed, so a dismissal change must also notify it or
            // bound views keep showing the warning.
            this.RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    /// <summary>
    /// IsVisible is notified when IsDismissed or the heuristic's IsProblemDetected changes.
    /// </summary>
    public bool IsVisible => Heuristic.IsProblemDetected && !IsDismissed;

    public ICommand DismissCommand { get; }
    public ICommand RestoreCommand { get; }
    public ICommand ToggleExpandedCommand { get; }

    /// <summary>
    /// Dismiss and Restore only tell the service; IsDismissed changes when the service raises
    /// DismissedStateChanged for this id, which also updates every other instance.
    /// </summary>
    private void Dismiss() => _displayStateService.Dismiss(Heuristic.HeuristicId);
    private void Restore() => _displayStateService.Restore(Heuristic.HeuristicId);
    private void ToggleExpanded() => IsExpanded = !IsExpanded;

    public void Dispose()
    {
        // Repeat calls are ignored; the flag is set in finally so a throwing dispose is not
        // retried.
        if (_isDisposed) return;
        try { _disposables.Dispose(); }
        finally { _isDisposed = true; }
    }
}
