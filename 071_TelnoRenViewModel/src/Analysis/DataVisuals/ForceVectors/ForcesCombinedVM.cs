/*
 * Backs the combined-force vector option. IsActive mirrors the model's ShowForcesCombined flag,
 * and IsChecked is local state that is mutually exclusive with the per-foot sibling, which it
 * reaches through the parent. Color converts between the model's color and a WPF color. A
 * subscription to the model flag raises IsActive and IsChecked each time the flag changes.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public sealed class ForcesCombinedVM : ReactiveObject, IForcesCombinedVM
{
    private bool _isDisposed;
    
    private readonly IForceVectorSettingsModel _forceVectorSettingsModel;
    private readonly IForceVectorSettingsVM _parent;

    private readonly DisposableGroup _cds = new();

    private bool _isChecked;

    public ForcesCombinedVM(IForceVectorSettingsVM parent, IForceVectorSettingsModel forceVectorSettingsModel)
    {
        _parent               = parent;
        _forceVectorSettingsModel = forceVectorSettingsModel;

        forceVectorSettingsModel.ShowForcesCombined
                                .Subscribe(_ => { this.RaisePropertyChanged(nameof(IsActive)); this.RaisePropertyChanged(nameof(IsChecked)); })
                                .AddTo(_cds);
    }

    public bool IsActive
    {
        get => _forceVectorSettingsModel.ShowForcesCombined.Value;
        set
        {
            // Any set is ignored while combined is on and per-foot is off, so the last active mode
            // cannot be switched off. For example, combined on and per-foot off: setting false
            // returns here.
            if (IsActive && !_forceVectorSettingsModel.ShowForcesPerFoot.Value) return;

            // Turning the mode off also clears its selection before the model is updated.
            if (!value) IsChecked = false;
            
            _forceVectorSettingsModel.SetShowForcesCombined(value);
        }
    }

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            if (value)
            {
                // Resetting to false first makes the RaiseAndSetIfChanged below always see a
                // change and notify. Clearing the sibling with false does not call back into this
                // setter, because only a true value reaches across.
                _isChecked                   = false; 
                _parent.ForcesPerFoot.IsChecked = false;
            }
            
            this.RaiseAndSetIfChanged(ref _isChecked, value);
            // The exposed color is tied to the selection, so it is re-announced on every change.
            this.RaisePropertyChanged(nameof(Color));
        }
    }

    public System.Windows.Media.Color Color
    {
        get => (_forceVectorSettingsModel.VectorCombinedColor.Value).ToWindowsColor();
        set
        {
            _forceVectorSettingsModel.SetVectorCombinedColor(value.FromWindowsColor());
            this.RaisePropertyChanged();
        }
    }
    
    public void Dispose()
    {
        if (_isDisposed) return;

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
