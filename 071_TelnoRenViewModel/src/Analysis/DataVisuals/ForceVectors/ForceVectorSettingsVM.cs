/*
 * Exposes force-vector display settings to the view. Each getter reads the settings model's
 * current value, and each setter writes through the model's Set method and then raises a change
 * notification. The constructor builds the combined and per-foot child view models and passes
 * itself, so each child can reach the other through it. ShowForceVectors and the moment-arm
 * availability flag are derived by combining model streams, and the moment-arm flag only exists
 * once SetMomentArmDependencies has run. All subscriptions collect in one disposable group, which
 * Dispose releases along with the children.
 */
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public class ForceVectorSettingsVM : ReactiveObject, IForceVectorSettingsVM
{
    private bool _isDisposed;
    
    private readonly IForceVectorSettingsModel _forceVectorSettingsModel;
    /// <summary>
    /// Holds the subscriptions built here so that one Dispose call ends them all.
    /// </summary>
    private readonly DisposableGroup _cds = new();

    private readonly ObservableAsPropertyHelper<bool> _showForceVectorsObs;
    /// <summary>
    /// Not readonly because it is assigned in SetMomentArmDependencies rather than in the
    /// constructor; it stays null until then.
    /// </summary>
    private ObservableAsPropertyHelper<bool> _isMomentArmAvailableObs;

    public ForceVectorSettingsVM(IForceVectorSettingsModel forceVectorSettingsModel)
    {
        _forceVectorSettingsModel = forceVectorSettingsModel;
        
        // Both children receive this instance and later read each other through its ForcesCombined
        // and ForcesPerFoot properties, so both properties must be set before any IsChecked
        // change.
        ForcesCombined            = new ForcesCombinedVM(this, forceVectorSettingsModel);
        ForcesPerFoot             = new ForcesPerFootVM(this, forceVectorSettingsModel);
        // True only while the latest values of both streams are true. CombineLatest emits nothing
        // until each stream has produced a value, so until then the property reads false.
        _showForceVectorsObs = forceVectorSettingsModel
                               .IsDataAvailable
                               .CombineLatest(forceVectorSettingsModel.ShowForceVectors, (isEnabled, showForce) => isEnabled && showForce)
                               .ToProperty(this, vm => vm.ShowForceVectors)
                               .AddTo(_cds);
    }
    
    public void SetMomentArmDependencies(IMomentArmSettingsVM momentArmSettingsVM)
    {
        MomentArm = momentArmSettingsVM;
        
        _isMomentArmAvailableObs = _forceVectorSettingsModel.IsDataAvailable
                                                            .CombineLatest(_forceVectorSettingsModel.CanShowMomentArm, (dataAvailable, canShow) => dataAvailable && canShow)
                                                            .ToProperty(this, vm => vm.IsMomentArmAvailableInDataVisualsMenu)
                                                            .AddTo(_cds);
    }
    
    public bool ShowForceVectors
    {
        get => _showForceVectorsObs.Value;
        set
        {
            // The getter still reads the combined stream, so setting true while data is
            // unavailable leaves ShowForceVectors false.
            _forceVectorSettingsModel.SetShowForceVectors(value);
            this.RaisePropertyChanged();
        }
    }
    
    public DataVisualsArrowSizeEnum Size
    {
        get => _forceVectorSettingsModel.Size.Value;
        set
        {
            _forceVectorSettingsModel.SetSize(value);
            this.RaisePropertyChanged();
        }
    }
    
    public IForcesCombinedVM ForcesCombined { get; set; }
    public IForcesPerFootVM ForcesPerFoot { get; set; }
    
    public bool ShowCoordinateSystem
    {
        get => _forceVectorSettingsModel.ShowCoordinateSystem.Value;
        set
        {
            _forceVectorSettingsModel.SetShowCoordinateSystem(value);
            this.RaisePropertyChanged();
        }
    }
    
    public bool ShowForceVectorDecomposition
    {
        get => _forceVectorSettingsModel.ShowForceVectorDecomposition.Value;
        set
        {
            _forceVectorSettingsModel.SetShowForceVectorDecomposition(value);
            this.RaisePropertyChanged();
        }
    }

    public IMomentArmSettingsVM MomentArm { get; private set; }
    
    /// <summary>
    /// Reads false until SetMomentArmDependencies has created the helper.
    /// </summary>
    public bool IsMomentArmAvailableInDataVisualsMenu => _isMomentArmAvailableObs?.Value ?? false;
    
    public void Dispose()
    {
        // A second Dispose call does nothing.
        if (_isDisposed) return;

        try
        {
            _cds?.Dispose();
            ForcesPerFoot?.Dispose();
            ForcesCombined?.Dispose();
            MomentArm?.Dispose();
            _showForceVectorsObs.Dispose();
            _isMomentArmAvailableObs?.Dispose();
        }
        finally
        {
            // Set in finally, so the object counts as disposed even if one of the inner Dispose
            // calls throws.
            _isDisposed = true;
        }
    }
}
