/*
 * Gathers the data-visuals settings sub-viewmodels (pressure distribution, force vectors, moment
 * arm and calibration) and derives visibility flags from model observables. The constructor checks
 * its dependencies and links the force vector viewmodel to the moment arm viewmodel. It then turns
 * availability and calibration streams into read-only properties through
 * ObservableAsPropertyHelper. The three Is...SettingsEnabled setters keep at most one panel
 * enabled by clearing the other two and raising their notifications by hand. Dispose releases the
 * helpers, the subscription group and the ForceVectors and MomentArm viewmodels, running only the
 * first time it is called.
 */
using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;

namespace TelnoRen.ViewModel.Analysis.DataVisuals;

public sealed class DataVisualsSettingsVM : ReactiveObject, IDataVisualsSettingsVM
{
    /// <summary>
    /// Makes Dispose run its body only once.
    /// </summary>
    bool _isDisposed;
    /// <summary>
    /// These three backing fields are written only by the Is...SettingsEnabled setters. Setting any
    /// one of them to true clears the other two.
    /// </summary>
    bool _isForceVectorsSettingsEnabled;
    bool _isPressureDistributionSettingsEnabled;
    bool _isMomentArmSettingsEnabled;

    /// <summary>
    /// Each helper is created in the constructor from a model observable. Its Value is the most
    /// recent result and starts as false until the source emits.
    /// </summary>
    readonly ObservableAsPropertyHelper<bool> _showIntroductionPopupObs;
    readonly ObservableAsPropertyHelper<bool> _showSettingsObs;
    readonly ObservableAsPropertyHelper<bool> _isDataAvailableObs;
    readonly ObservableAsPropertyHelper<bool> _isForceVectorsDataAvailableObs;

    readonly ObservableAsPropertyHelper<bool> _isMomentArmDataAvailableObs;
    readonly DisposableGroup _cds = new DisposableGroup();

    public DataVisualsSettingsVM(
        ICalibrationModel calibrationModel,
        ICalibrationVM calibrationVM,
        IForceVectorSettingsVM forceVectorSettingsVM,
        IForceVectorSettingsModel forceVectorSettingsModel,
        IPressureDistributionSettingsVM pressureDistributionSettingsVM,
        IPressureDistributionSettingsModel pressureDistributionSettingsModel,
        IMomentArmSettingsVM momentArmSettingsVM) {
        // Each check throws ArgumentNullException naming the parameter before any property is
        // assigned.
        ArgumentNullException.ThrowIfNull(pressureDistributionSettingsVM, nameof(pressureDistributionSettingsVM));
        ArgumentNullException.ThrowIfNull(calibrationModel, nameof(calibrationModel));
        ArgumentNullException.ThrowIfNull(calibrationVM, nameof(calibrationVM));
        ArgumentNullException.ThrowIfNull(forceVectorSettingsVM, nameof(forceVectorSettingsVM));
        ArgumentNullException.ThrowIfNull(pressureDistributionSettingsModel, nameof(pressureDistributionSettingsModel));
        ArgumentNullException.ThrowIfNull(momentArmSettingsVM, nameof(momentArmSettingsVM));

        PressureDistributionSettings = pressureDistributionSettingsVM;
        ForceVectors = forceVectorSettingsVM;
        MomentArm = momentArmSettingsVM;
        Calibration = calibrationVM;
        
        // The moment arm viewmodel is passed on only when the concrete ForceVectorSettingsVM is
        // supplied; other implementations are used without it.
        if (forceVectorSettingsVM is ForceVectorSettingsVM forceVectorSettingsVMConcrete)
            forceVectorSettingsVMConcrete.SetMomentArmDependencies(momentArmSettingsVM);

        // CombineLatest emits only after both streams have produced a value, and then again on
        // every later change of either one. For example, force vectors true with pressure false
        // gives true; both false gives false.
        _isDataAvailableObs = forceVectorSettingsModel.IsDataAvailable.CombineLatest(pressureDistributionSettingsModel.IsDataAvailable,
                    (forceVectorDataAvailable, pressureDistributionDataAvailable) => forceVectorDataAvailable || pressureDistributionDataAvailable)
            .ToProperty(this, vm => vm.IsDataAvailable)
            .AddTo(_cds);

        // Forwards the force vector model's availability straight to the menu flag, with no
        // combining.
        _isForceVectorsDataAvailableObs = forceVectorSettingsModel.IsDataAvailable.ToProperty(this, vm => vm.IsForceVectorsAvailableInDataVisualsMenu).AddTo(_cds);
        // The moment arm menu flag is driven by the force vector model's IsDataAvailable stream.
        _isMomentArmDataAvailableObs = forceVectorSettingsModel.IsDataAvailable.ToProperty(this, vm => vm.IsMomentArmAvailableInDataVisualsMenu).AddTo(_cds);
        
        // The popup shows only while calibration status is NotStarted and calibration is not set up.
        // Either condition alone hides it.
        _showIntroductionPopupObs = calibrationModel.IsSetUp.CombineLatest(calibrationModel.CalibrationStatus,
                (isSetup, status) => status == CalibrationStatusEnum.NotStarted && isSetup == false)
            .ToProperty(this, vm => vm.ShowIntroductionPopup)
            .AddTo(_cds);

        // Settings show once set up, unless calibration status is NotStarted. For example, IsSetUp=true
        // with status NotStarted gives false.
        _showSettingsObs = calibrationModel.IsSetUp.CombineLatest(calibrationModel.CalibrationStatus,
                (isSetup, status) => status != CalibrationStatusEnum.NotStarted && isSetup)
            .ToProperty(this, vm => vm.ShowSettings)
            .AddTo(_cds);
    }

    /// <summary>
    /// Read-only views of the helpers. Change notifications come from ToProperty, not from these
    /// getters.
    /// </summary>
    public bool IsDataAvailable => _isDataAvailableObs.Value;
    public bool IsForceVectorsAvailableInDataVisualsMenu => _isForceVectorsDataAvailableObs.Value;

    public bool IsForceVectorsSettingsEnabled
    {
        get => _isForceVectorsSettingsEnabled;
        set
        {
            // There is no equality check, so PropertyChanged is raised even when the same value is
            // assigned again.
            _isForceVectorsSettingsEnabled = value;
            if (_isForceVectorsSettingsEnabled)
            {
                // The fields are written directly, so the other setters' logic does not run. Their
                // change notifications are raised here so that bindings pick up the cleared
                // values.
                _isPressureDistributionSettingsEnabled = false;
                _isMomentArmSettingsEnabled = false;
                this.RaisePropertyChanged(nameof(IsPressureDistributionSettingsEnabled));
                this.RaisePropertyChanged(nameof(IsMomentArmSettingsEnabled));
            }

            // With no argument, the caller member name supplies IsForceVectorsSettingsEnabled.
            this.RaisePropertyChanged();
        }
    }

    public bool IsPressureDistributionSettingsEnabled
    {
        get => _isPressureDistributionSettingsEnabled;
        set
        {
            // Same exclusive pattern: true clears force vectors and moment arm, while false
            // changes only this flag.
            _isPressureDistributionSettingsEnabled = value;
            if (_isPressureDistributionSettingsEnabled)
            {
                _isForceVectorsSettingsEnabled = false;
                _isMomentArmSettingsEnabled = false;
                this.RaisePropertyChanged(nameof(IsForceVectorsSettingsEnabled));
                this.RaisePropertyChanged(nameof(IsMomentArmSettingsEnabled));
            }

            this.RaisePropertyChanged();
        }
    }

    public bool IsMomentArmSettingsEnabled
    {
        get => _isMomentArmSettingsEnabled;
        set
        {
            // Same exclusive pattern: true clears force vectors and pressure distribution, while
            // false changes only this flag.
            _isMomentArmSettingsEnabled = value;
            if (_isMomentArmSettingsEnabled)
            {
                _isForceVectorsSettingsEnabled = false;
                _isPressureDistributionSettingsEnabled = false;
                this.RaisePropertyChanged(nameof(IsForceVectorsSettingsEnabled));
                this.RaisePropertyChanged(nameof(IsPressureDistributionSettingsEnabled));
            }

            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Both flags are derived in the constructor from IsSetUp and CalibrationStatus.
    /// </summary>
    public bool ShowIntroductionPopup => _showIntroductionPopupObs.Value;
    public bool ShowSettings => _showSettingsObs.Value;
    public IPressureDistributionSettingsVM PressureDistributionSettings { get; }
    public IForceVectorSettingsVM ForceVectors { get; }
    public IMomentArmSettingsVM MomentArm { get; }
    public ICalibrationVM Calibration { get; set; }

    public bool IsMomentArmAvailableInDataVisualsMenu => _isMomentArmDataAvailableObs.Value;
    
    public void Dispose()
    {
        // A second call returns at once, so the children are not disposed twice.
        if (_isDisposed)
            return;

        try
        {
            // The group is released first, then the helpers and the two sub-viewmodels owned here.
            // PressureDistributionSettings and Calibration are not disposed by this method.
            _cds.Dispose();
            _isDataAvailableObs?.Dispose();
            _showIntroductionPopupObs?.Dispose();
            _showSettingsObs?.Dispose();
            ForceVectors?.Dispose();
            MomentArm?.Dispose();
            _isForceVectorsDataAvailableObs.Dispose();
            _isMomentArmDataAvailableObs.Dispose();
        }
        finally
        {
            // The finally block sets the flag even if one of the Dispose calls throws, so a later
            // call does not try again.
            _isDisposed = true;
        }
    }
}
