/*
 * Mirrors a warnings stack into UI-bindable state: a live list of warning strings, a flag saying
 * whether dismissal is allowed, and a flag saying whether the warnings should show. The main
 * constructor subscribes to the source once. DismissCommand feeds a subject that hides the
 * warnings, and Dispose tears the subscriptions down once.
 */
using DynamicData;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Rx;
using Prism.Commands;
using PropertyChanged;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Extensions;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxWarningsStackVM : ReactiveObject, IDataBoxWarningsStackVM {
    private readonly ObservableAsPropertyHelper<bool> _canDismissProp;
    private readonly ObservableAsPropertyHelper<bool> _showWarningsProp;
    private readonly IDisposable _sub;
    private readonly BehaviorSubject<bool> _warningsDismissed = new(false);
    private readonly ReadOnlyObservableCollection<string> _warnings;
    private bool _isDisposed;

    public DataBoxWarningsStackVM(IAnalysisEntryWarningsStack warningsStack, ISchedulers schedulers) {
        ArgumentNullException.ThrowIfNull(warningsStack);
        ArgumentNullException.ThrowIfNull(schedulers);
        // The DynamicData change set is moved onto the UI dispatcher before Bind, so _warnings is
        // only changed on the UI thread where bound views read it.
        _sub = warningsStack
            .Warnings
            .Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _warnings)
            .Subscribe();
        _canDismissProp = warningsStack
            .CanDismiss
            .ToProperty(this, x => x.CanDismiss, false);
        // The command only ever pushes true, and nothing shown here resets the subject. After one
        // dismissal ShowWarnings stays false for the rest of this instance's life.
        DismissCommand = new DelegateCommand(() => _warningsDismissed.OnNext(true));
        // ShowWarnings requires both a nonzero warning count and no dismissal. For example, a
        // count of 3 with dismissed false gives true; once dismissed becomes true, the result is
        // false whatever the count.
        _showWarningsProp = warningsStack.Warnings.CountChanged
            .Select(v => v > 0)
            .CombineLatest(_warningsDismissed, (a, b) => b == false && a)
            .ToProperty(this, x => x.ShowWarnings, false);
    }

    /// <summary>
    /// Creates an instance whose Warnings is an empty collection and which has no source
    /// subscriptions.
    /// </summary>
    public DataBoxWarningsStackVM() {
        _warnings = new ReadOnlyObservableCollection<string>([]);
    }

    public bool CanDismiss => _canDismissProp.Value;
    public ICommand DismissCommand { get; }
    public bool ShowWarnings => _showWarningsProp.Value;
    public ReadOnlyObservableCollection<string> Warnings => _warnings;

    /// <summary>
    /// _isDisposed is set in finally, so repeated calls return early even if one of the disposals
    /// throws.
    /// </summary>
    public void Dispose() {
        if (_isDisposed) {
            return;
        }

        try {
            _showWarningsProp.Dispose();
            _warningsDismissed.Dispose();
            _canDismissProp.Dispose();
            _sub?.Dispose();
        } finally {
            _isDisposed = true;
        }
    }
}
