/*
 * Backs the per-foot force vector option. IsActive mirrors the model's ShowForcesPerFoot flag, and
 * IsEnabled follows the model's per-foot availability stream. IsChecked is a local selection that
 * is exclusive with the combined sibling. LeftColor and RightColor map to the model's front and
 * back vector colors. When the model turns per-foot display off, the subscription clears the
 * selection and refreshes the bound properties.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public sealed class ForcesPerFootVM : ReactiveObject, IForcesPerFootVM
{
    private bool _isDisposed;

    private readonly IForceVectorSettingsModel _forceVectorSettingsModel;
    private readonly IForceVectorSettingsVM _parent;

    private readonly DisposableGroup _cds = new();

    private readonly ObservableAsPropertyHelper<bool> _isEnabledObs;

    private bool _isChecked;

    public ForcesPerFootVM(IForceVectorSettingsVM parent, IForceVectorSettingsModel forceVectorSettingsModel)
    {
        _parent               = parent;
        _forceVectorSettingsModel = forceVectorSettingsModel;

        // Starts checked whenever per-foot display is already on in the model.
        _isChecked = _forceVectorSettingsModel.ShowForcesPerFoot.Value;
        
        // IsEnabled reads the model's availability stream and changes with it.
        _isEnabledObs = forceVectorSettingsModel.IsForcesPerFootAvailable
                                                .ToProperty(this, vm => vm.IsEnabled)
                                                .AddTo(_cds);
        
        forceVectorSettingsModel.ShowForcesPerFoot
                                .Subscribe(show =>
                                {
                                    // Going through the IsChecked setter here, rather than the
                                    // field, also raises the two color notifications.
                                    if (!show) IsChecked = false;
                                    this.RaisePropertyChanged(nameof(IsActive));
                                    this.RaisePropertyChanged(nameof(IsChecked));
                                })
                                .AddTo(_cds);
    }

    
    public bool IsActive
    {
        get => _forceVectorSettingsModel.ShowForcesPerFoot.Value;
        set
        {
            // This mirrors the combined rule: the set is ignored while per-foot is on and combined
            // is off, so at least one mode stays active.
            if (!_forceVectorSettingsModel.ShowForcesCombined.Value && IsActive) return;

            if (!value) IsChecked = false;
            
            _forceVectorSettingsModel.SetShowForcesPerFoot(value);
            // Raised here as well as by the model subscription, so the view is notified even if
            // the model emits no new value.
            this.RaisePropertyChanged();
        }
    }

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            if (value)
            {
                // Same exclusivity as the combined option: the field reset forces a notification,
                // and only a true value clears the sibling, so the two setters never recurse.
                _isChecked                    = false;
                _parent.ForcesCombined.IsChecked = false;
            }

            this.RaiseAndSetIfChanged(ref _isChecked, value);
            // Both foot colors depend on the selection state.
            this.RaisePropertyChanged(nameof(LeftColor));
            this.RaisePropertyChanged(nameof(RightColor));
        }
    }

    public bool IsEnabled => _isEnabledObs.Value;

    public System.Windows.Media.Color LeftColor
    {
        get => (_forceVectorSettingsModel.VectorFrontColor.Value).ToWindowsColor();
        set
        {
            _forceVectorSettingsModel.SetVectorFrontColor(value.FromWindowsColor());
            this.RaisePropertyChanged();
        }
    }

    public System.Windows.Media.Color RightColor
    {
        get => (_forceVectorSettingsModel.VectorBackColor.Value).ToWindowsColor();
        set
        {
            _forceVectorSettingsModel.SetVectorBackColor(value.FromWindowsColor());
            this.RaisePropertyChanged();
        }
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _cds?.Dispose();
            // The helper is also in _cds; disposing it a second time here adds no new effect.
            _isEnabledObs?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
