/*
 * Holds view state for the combined-forces option. IsActive and Color read and write the
 * force-vector model directly. A subscription to the model's ShowForcesCombined re-raises IsActive
 * and IsChecked, so bindings refresh whenever the model changes. IsChecked is local state kept
 * exclusive with the per-foot entry through the parent.
 */
using System.Reactive.Disposables;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using MelraLin.Utils;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.ForceVectors;

namespace TelnoRen.ViewModel.Analysis.ForceVectors;

public sealed class ForcesCombinedVM : ReactiveObject, IForcesCombinedVM, IDisposable
{
    private readonly CompositeDisposable _cds = new();
    private bool _isDisposed;
    private bool _isChecked;
    private readonly IForceVectorModel _forceVectorModel;
    private readonly IForceVectorSettingsVM _parent;

    public ForcesCombinedVM(
        IForceVectorSettingsVM parent,
        IForceVectorModel forceVectorModel)
    {
        _parent = parent;
        _forceVectorModel = forceVectorModel;
        forceVectorModel.ShowForcesCombined
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(IsActive));
                this.RaisePropertyChanged(nameof(IsChecked));
            })
            .AddTo(_cds);
    }

    public bool IsActive
    {
        get => _forceVectorModel.ShowForcesCombined.Value;
        set
        {
            // While combined forces show and per-foot forces are hidden, every set is ignored, so
            // the two display modes are never both off. Example: active true, per-foot false, set
            // false leaves it active.
            if (IsActive && !_forceVectorModel.ShowForcesPerFoot.Value)
                return;

            // Deactivating also clears the check, before the model is updated.
            if (!value)
                IsChecked = false;

            _forceVectorModel.SetShowForcesCombined(value);
        }
    }

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            // Resetting to false first makes RaiseAndSetIfChanged see a change and raise even when
            // it was already true, and unchecking per-foot keeps at most one entry checked.
            if (value)
            {
                _isChecked = false;
                _parent.ForcesPerFoot.IsChecked = false;
            }

            this.RaiseAndSetIfChanged(ref _isChecked, value);
            // Color is re-raised with each check change.
            this.RaisePropertyChanged(nameof(Color));
        }
    }

    public Color Color
    {
        get => _forceVectorModel.VectorCombinedColor.Value;
        set
        {
            _forceVectorModel.SetVectorCombinedColor(value);
            this.RaisePropertyChanged(nameof(Color));
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _cds?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
