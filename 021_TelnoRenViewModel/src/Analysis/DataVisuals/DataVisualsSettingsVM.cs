/*
 * Gathers the calibration, force vector, pressure distribution and moment arm settings view models
 * behind one object, and derives which panels and popups to show. The constructor checks its
 * arguments and stores the child view models. It links the moment arm view model into the concrete
 * force vector view model and turns model observables into read-only properties through
 * ObservableAsPropertyHelper. Three enable flags form a one-of-three selection kept by their
 * setters. Dispose releases the helpers, the group and the force vector and moment arm view
 * models, once.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;
using System;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Analysis.DataVisuals
{
    public sealed class DataVisualsSettingsVM : ReactiveObject, IDataVisualsSettingsVM
    {
        public DataVisualsSettingsVM(
            ICalibrationModel calibrationModel,
            ICalibrationVM calibrationVM,
            IForceVectorSettingsVM forceVectorSettingsVM,
            IForceVectorSettingsModel forceVectorSettingsModel,
            IPressureDistributionSettingsVM pressureDistributionSettingsVM,
            IPressureDistributionSettingsModel pressureDistributionSettingsModel,
            IMomentArmSettingsVM momentArmSettingsVM)
        {
            // Throws ArgumentNullException before any property is assigned.
            ArgumentNullException.ThrowIfNull(pressureDistributionSettingsVM);
            ArgumentNullException.ThrowIfNull(calibrationModel);
            ArgumentNullException.ThrowIfNull(calibrationVM);
            ArgumentNullException.ThrowIfNull(forceVectorSettingsVM);
            ArgumentNullException.ThrowIfNull(pressureDistributionSettingsModel);
            ArgumentNullException.ThrowIfNull(momentArmSettingsVM);

            PressureDistributionSettings = pressureDistributionSettingsVM;
            ForceVectors = forceVectorSettingsVM;
            MomentArm = momentArmSettingsVM;
            Calibration = calibrationVM;

            // Set up the moment arm dependencies for force vector settings
            if (forceVectorSettingsVM is ForceVectorSettingsVM concreteForceVectorSettingsVM)
            {
                // Only the concrete ForceVectorSettingsVM receives the moment arm view model; any
                // other implementation is stored without this link.
                concreteForceVectorSettingsVM.SetMomentArmDependencies(momentArmSettingsVM);
            }

            // CombineLatest emits only once both IsDataAvailable streams have produced a value,
            // and again on each later change of either one. The result is true when either source
            // has data: force false and pressure true gives true. Before the first emission the
            // property reads false, the default for bool.
            _isDataAvailableObs = forceVectorSettingsModel.IsDataAvailable.CombineLatest(pressureDistributionSettingsModel.IsDataAvailable, (forceVectorDataAvailable, pressureDistributionDataAvailable) => forceVectorDataAvailable || pressureDistributionDataAvailable).ToProperty(this, vm => vm.IsDataAvailable).AddTo(_cds);
            // Both menu availability properties follow only the force vector model's
            // IsDataAvailable; pressure data has no effect on them.
            _isForceVectorsDataAvailableObs = forceVectorSettingsModel.IsDataAvailable.ToProperty(this, vm => vm.IsForceVectorsAvailableInDataVisualsMenu).AddTo(_cds);
            _isMomentArmDataAvailableObs = forceVectorSettingsModel.IsDataAvailable.ToProperty(this, vm => vm.IsMomentArmAvailableInDataVisualsMenu).AddTo(_cds);
            // True only while calibration is NotStarted and the model is not set up; isSetup false
            // with status Started gives false.
            _showIntroductionPopupObs = calibrationModel.IsSetUp.CombineLatest(calibrationModel.CalibrationStatus, (isSetup, status) => status == CalibrationStatusEnum.NotStarted && isSetup == false).ToProperty(this, x => x.ShowIntroductionPopup).AddTo(_cds);
            // isSetup true gives true with NotStarted and false with Started; isSetup false always
            // gives false.
            _showSettingsObs = calibrationModel.IsSetUp.CombineLatest(calibrationModel.CalibrationStatus, (isSetup, status) => status != CalibrationStatusEnum.Started && isSetup).ToProperty(this, x => x.ShowSettings).AddTo(_cds);
        }
        
        /// <summary>
        /// Holds the helpers created in the constructor so Dispose can release them together.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();
        private bool _isDisposed;

        //Observables
        public bool IsDataAvailable => _isDataAvailableObs.Value;
        public bool IsForceVectorsAvailableInDataVisualsMenu => _isForceVectorsDataAvailableObs.Value;
        private readonly ObservableAsPropertyHelper<bool> _showIntroductionPopupObs;
        private readonly ObservableAsPropertyHelper<bool> _showSettingsObs;
        private readonly ObservableAsPropertyHelper<bool> _isDataAvailableObs;
        private readonly ObservableAsPropertyHelper<bool> _isForceVectorsDataAvailableObs;
        private readonly ObservableAsPropertyHelper<bool> _isMomentArmDataAvailableObs;
        private bool _isForceVectorsSettingsEnabled;
        private bool _isPressureDistributionSettingsEnabled;
        private bool _isMomentArmSettingsEnabled;

        //Properties
        public bool IsForceVectorsSettingsEnabled
        {
            get => _isForceVectorsSettingsEnabled;
            // Setting true writes false into the other two fields directly and raises their
            // notifications, so at most one of the three is true. Setting false clears only this
            // flag, so all three can be false. Notifications are raised even when the value did
            // not change.
            set
            {
                _isForceVectorsSettingsEnabled = value;
                if (_isForceVectorsSettingsEnabled)
                {
                    _isPressureDistributionSettingsEnabled = false;
                    _isMomentArmSettingsEnabled = false;
                    this.RaisePropertyChanged(nameof(IsPressureDistributionSettingsEnabled));
                    this.RaisePropertyChanged(nameof(IsMomentArmSettingsEnabled));
                }
                this.RaisePropertyChanged(nameof(IsForceVectorsSettingsEnabled));
            }
        }

        public bool IsPressureDistributionSettingsEnabled
        {
            get => _isPressureDistributionSettingsEnabled;
            // Follows the same one-of-three rule. Setting this true while force vectors is enabled
            // leaves force vectors false and this true.
            set
            {
                _isPressureDistributionSettingsEnabled = value;
                if (_isPressureDistributionSettingsEnabled)
                {
                    _isForceVectorsSettingsEnabled = false;
                    _isMomentArmSettingsEnabled = false;
                    this.RaisePropertyChanged(nameof(IsForceVectorsSettingsEnabled));
                    this.RaisePropertyChanged(nameof(IsMomentArmSettingsEnabled));
                }
                this.RaisePropertyChanged(nameof(IsPressureDistributionSettingsEnabled));
            }
        }

        public bool IsMomentArmSettingsEnabled
        {
            get => _isMomentArmSettingsEnabled;
            // Follows the same one-of-three rule as the other two setters.
            set
            {
                _isMomentArmSettingsEnabled = value;
                if (_isMomentArmSettingsEnabled)
                {
                    _isForceVectorsSettingsEnabled = false;
                    _isPressureDistributionSettingsEnabled = false;
                    this.RaisePropertyChanged(nameof(IsForceVectorsSettingsEnabled));
                    this.RaisePropertyChanged(nameof(IsPressureDistributionSettingsEnabled));
                }
                this.RaisePropertyChanged(nameof(IsMomentArmSettingsEnabled));
            }
        }

        public bool ShowIntroductionPopup => _showIntroductionPopupObs.Value;

        public bool ShowSettings => _showSettingsObs.Value;

        //Settings Properties
        public IPressureDistributionSettingsVM PressureDistributionSettings { get; }

        public IForceVectorSettingsVM ForceVectors { get; }

        public IMomentArmSettingsVM MomentArm { get; }

        public ICalibrationVM Calibration { get; set; }

        public bool IsMomentArmAvailableInDataVisualsMenu => _isMomentArmDataAvailableObs.Value;

        /// <summary>
        /// The finally block marks the instance disposed even if a release throws, so later calls
        /// return at once.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Disposing the group first ends the helper subscriptions held in it, and the
                // helpers are then also disposed directly.
                _cds.Dispose();
                _isDataAvailableObs?.Dispose();
                _showIntroductionPopupObs?.Dispose();
                _showSettingsObs?.Dispose();
                // These two child view models are released by this instance.
                ForceVectors?.Dispose();
                MomentArm?.Dispose();
                _isForceVectorsDataAvailableObs.Dispose();
                _isMomentArmDataAvailableObs.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
