/*
 * Backs the force-vector settings panel. Value properties read the force-vector model's current
 * values and write through its setters. It builds the combined and per-foot child view models with
 * itself as parent and holds the injected calibration view model. Two flags, derived from setup
 * state and calibration status, pick the panel: when calibration is not in progress, the
 * introduction popup shows if not set up and the settings show if set up. While calibration runs,
 * both flags are false.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using MelraLin.Utils;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.ForceVectors;

namespace TelnoRen.ViewModel.Analysis.ForceVectors;

public class ForceVectorSettingsVM : ReactiveObject, IForceVectorSettingsVM, IDisposable
{
    private readonly CompositeDisposable _cds = new();
    private bool _isDisposed;
    private readonly ObservableAsPropertyHelper<bool> _isEnabledObs;
    private readonly ObservableAsPropertyHelper<bool> _showIntroductionPopupObs;
    private readonly ObservableAsPropertyHelper<bool> _showSettingsObs;
    private readonly IForceVectorModel _forceVectorModel;

    public ForceVectorSettingsVM(
        IForceVectorModel forceVectorModel,
        IForceVectorCalibrationModel calibrationModel,
        IForceVectorCalibrationVM calibrationVM)
    {
        _forceVectorModel = forceVectorModel;
        // Children get this instance so they can reach each other; ForcesCombined unchecks
        // ForcesPerFoot through it.
        ForcesCombined = new ForcesCombinedVM(this, forceVectorModel);
        ForcesPerFoot = new ForcesPerFootVM(this, forceVectorModel);
        Calibration = calibrationVM;
        _isEnabledObs = forceVectorModel.IsEnabled
            .ToProperty(this, vm => vm.IsEnabled)
            .AddTo(_cds);
        // CombineLatest emits only after both IsSetUp and CalibrationStatus have produced a value,
        // so the flag reads false until then. Example: not set up and Stopped gives popup true and
        // settings false.
        _showIntroductionPopupObs = calibrationModel.IsSetUp
            .CombineLatest(calibrationModel.CalibrationStatus, (isSetup, status) =>
                status != CalibrationStatusEnum.InProgress && !isSetup
            )
            .ToProperty(this, vm => vm.ShowIntroductionPopup)
            .AddTo(_cds);
        _showSettingsObs = calibrationModel.IsSetUp
            .CombineLatest(calibrationModel.CalibrationStatus, (isSetup, status) =>
                status != CalibrationStatusEnum.InProgress && isSetup
            )
            .ToProperty(this, vm => vm.ShowSettings)
            .AddTo(_cds);
    }

    public bool IsEnabled => _isEnabledObs.Value;

    /// <summary>
    /// The getter reads the model, so the setter raises the change itself. The ArrowSize and
    /// Behavior setters raise nothing here.
    /// </summary>
    public bool ShowForceVectors
    {
        get => _forceVectorModel.ShowForceVectors.Value;
        set
        {
            _forceVectorModel.SetShowForceVectors(value);
            this.RaisePropertyChanged(nameof(ShowForceVectors));
        }
    }

    public ForceVectorArrowSizeEnum ArrowSize
    {
        get => _forceVectorModel.ArrowSize.Value;
        set => _forceVectorModel.SetForceVectorArrowSize(value);
    }

    public ForceVectorBehaviorEnum Behavior
    {
        get => _forceVectorModel.Behavior.Value;
        set => _forceVectorModel.SetBehavior(value);
    }

    public IForcesCombinedVM ForcesCombined { get; set; }

    public IForcesPerFootVM ForcesPerFoot { get; set; }

    public IForceVectorCalibrationVM Calibration { get; set; }

    public bool ShowIntroductionPopup => _showIntroductionPopupObs.Value;

    public bool ShowSettings => _showSettingsObs.Value;

    public bool ShowCoordinateSystem
    {
        get => _forceVectorModel.ShowCoordinateSystem.Value;
        set
        {
            _forceVectorModel.SetShowCoordinateSystem(value);
            this.RaisePropertyChanged(nameof(ShowCoordinateSystem));
        }
    }

    /// <summary>
    /// Releases subscriptions, the per-foot child and the property helpers once; the flag is set in
    /// finally.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _cds?.Dispose();
            ForcesPerFoot?.Dispose();

            _isEnabledObs?.Dispose();
            _showIntroductionPopupObs?.Dispose();
            _showSettingsObs?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
