/*
 * Turns a calibration model into bindable state for the view: per-viewport progress lists, status
 * flags, button text, save state and last update time are all projected from the model's
 * observables. Each subscription and property helper built in the constructor is added to one
 * shared disposable group, which Dispose tears down. Status changes, marshalled to the UI
 * dispatcher, also switch the multi-view layout and toggle hit testing and transparency on the
 * motion capture viewport. Commands forward straight to the model, except Delete, which first
 * sends a yes/no question through the default messenger and deletes only after a Yes reply.
 */
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.WPF.VM;
using MelraLin.WPF.VM.Dialog;
using MelraLin.Utils.Rx;
using MelraLin.WPF.Base;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Calibration
{
    public class CalibrationVM: ReactiveObject, ICalibrationVM , IDisposable
    {
        private bool _isDisposed;
        /// <summary>
        /// Holds every subscription and property helper created in the constructor, so disposing it
        /// stops all of them at once.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();
        private readonly ICalibrationModel _calibrationModel;

        /// <summary>
        /// Filled by the Bind calls in the constructor with view models made by
        /// TransformCalibration; the view reads them only through the read-only properties.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ICalibrationProgressVM> _calibrationProgressViewPortAObs;
        private readonly ReadOnlyObservableCollection<ICalibrationProgressVM> _calibrationProgressViewPortBObs;

        private readonly ObservableAsPropertyHelper<bool> _isCalibrationInProgressProp;
        private readonly ObservableAsPropertyHelper<bool> _canSaveObs;
        private readonly ObservableAsPropertyHelper<DateTime> _lastUpdateObs;
        private readonly ObservableAsPropertyHelper<bool> _inCompareModeObs;
        private readonly IMultiViewVM _multiViewVM;
        private readonly ObservableAsPropertyHelper<bool> _isAutoCalibrationInProgressProp;
        private readonly ObservableAsPropertyHelper<string> _autoDetectButtonTextProp;

        /// <summary>
        /// Every pipeline starts here and keeps running until Dispose disposes the group.
        /// </summary>
        public CalibrationVM(ICalibrationModel calibrationModel,
            IAnalysisViewModeModel analysisViewModeModel,
            IMotionCaptureViewPortModel motionCaptureViewPortModel,
            IMultiViewVM multiViewVM,
            ISchedulers schedulers)
        {
            _calibrationModel = calibrationModel;
            _multiViewVM = multiViewVM;

            // These two subscriptions only track whether each port has any calibration at all.
            // They are kept apart from the Bind pipelines so the flags follow the source collections.
            calibrationModel.CalibrationProgressViewPortA.Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .QueryWhenChanged(items => items.Count > 0)
                .SubCatchLog(any =>
                {
                    HasViewPortAData = any;
                })
                .AddTo(_cds);
            
            calibrationModel.CalibrationProgressViewPortB.Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .QueryWhenChanged(items => items.Count > 0)
                .SubCatchLog(any =>
                {
                    HasViewPortBData = any;
                })
                .AddTo(_cds);
            
            // Transform runs before ObserveOn, so TransformCalibration executes on whatever thread
            // the model publishes on, while Bind changes the collection only on the UI dispatcher,
            // where WPF-bound collections must be changed.
            calibrationModel.CalibrationProgressViewPortA.Connect()
                .Transform(TransformCalibration)
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _calibrationProgressViewPortAObs)
                .SubCatchLog()
                .AddTo(_cds);

            calibrationModel.CalibrationProgressViewPortB.Connect()
                .Transform(TransformCalibration)
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _calibrationProgressViewPortBObs)
                .SubCatchLog()
                .AddTo(_cds);

            // True only when the view mode equals Compare; every other mode gives false.
            _inCompareModeObs = analysisViewModeModel.AnalysisViewMode
                .Select(viewMode => viewMode == MotionCatalyst.Settings.Gui.ViewMode.Compare)
                .ToProperty(this, vm => vm.InCompareMode)
                .AddTo(_cds);

            calibrationModel.CalibrationStatus
                .ObserveOn(schedulers.UiDispatcher)
                .Subscribe(status =>
                {
                    // Both calibration kinds switch the screen layout, turn hit testing off and
                    // turn transparency on; any other status, including None, turns hit testing
                    // back on and transparency off.
                    switch (status)
                    {
                        case CalibrationStatusEnum.Automatic:
                        case CalibrationStatusEnum.Manual:
                            SwitchCameraLayoutForCalibration();
                            motionCaptureViewPortModel.SetIsHitTestVisible(false);
                            motionCaptureViewPortModel.SetIsTransparencyEnabled(true);
                            break;

                        default:
                            motionCaptureViewPortModel.SetIsHitTestVisible(true);
                            motionCaptureViewPortModel.SetIsTransparencyEnabled(false);
                            break;
                    }
                }).AddTo(_cds);

            // Any status other than None counts as in progress, so a Manual calibration makes this
            // true while IsAutoCalibrationInProgress stays false.
            _isCalibrationInProgressProp = calibrationModel.CalibrationStatus
                .Select(w => w != CalibrationStatusEnum.None)
                .ToProperty(this, vm => vm.IsInProgress)
                .AddTo(_cds);

            _isAutoCalibrationInProgressProp = calibrationModel.CalibrationStatus
                .Select(w => w == CalibrationStatusEnum.Automatic)
                .ToProperty(this, vm => vm.IsAutoCalibrationInProgress)
                .AddTo(_cds);
            
            // Built from this object's own property rather than the model, so the text follows the
            // change notification of IsAutoCalibrationInProgress: status Automatic gives
            // "Auto-detection in progress...", while Manual or None gives "Autodetect".
            _autoDetectButtonTextProp = this.WhenAnyValue(vm => vm.IsAutoCalibrationInProgress)
                .Select(res=>res ? "Auto-detection in progress..." : "Autodetect" )
                .ToProperty(this, vm => vm.AutoDetectButtonText)
                .AddTo(_cds);
            
            _canSaveObs = calibrationModel.CanSave
                .ToProperty(this, vm => vm.CanSave)
                .AddTo(_cds);

            _lastUpdateObs = calibrationModel.LastUpdate
                .ToProperty(this, vm => vm.LastUpdate)
                .AddTo(_cds);
        }

        public bool CanSave => _canSaveObs.Value;
        public bool IsInProgress => _isCalibrationInProgressProp.Value;
        public bool IsAutoCalibrationInProgress => _isAutoCalibrationInProgressProp.Value;
        public string AutoDetectButtonText => _autoDetectButtonTextProp.Value;
        public DateTime LastUpdate => _lastUpdateObs.Value;

        [Reactive]
        public bool HasViewPortAData { get; private set; }
        
        [Reactive]
        public bool HasViewPortBData { get; private set; }
        
        public bool InCompareMode => _inCompareModeObs.Value;

        /// <summary>
        /// Each read of a command property returns a new DelegateCommand, and no can-execute
        /// predicate is passed to any of them.
        /// </summary>
        public ICommand StartAutomaticCalibration
        {
            get { return new DelegateCommand(() => { _calibrationModel.StartAutomaticCalibration(); }); }
        }

        public ICommand StartManualCalibration
        {
            get { return new DelegateCommand(() => { _calibrationModel.StartManualCalibration(); }); }
        }

        /// <summary>
        /// Resets the model's progress rather than deleting stored calibrations.
        /// </summary>
        public ICommand Cancel
        {
            get { return new DelegateCommand(() => { _calibrationModel.ResetProgress(); }); }
        }

        public ICommand Save
        {
            get { return new DelegateCommand(() => { _calibrationModel.Finish(); }); }
        }

        public ICommand Delete
        {
            // The command parameter from the view is the identifier of the viewport calibration to
            // delete, passed on to DeleteConfirmation.
            get { return new DelegateCommand<DataVisualViewIdentifier>(DeleteConfirmation); }
        }

        public ReadOnlyObservableCollection<ICalibrationProgressVM> CalibrationProgressViewPortA => _calibrationProgressViewPortAObs;
        public ReadOnlyObservableCollection<ICalibrationProgressVM> CalibrationProgressViewPortB => _calibrationProgressViewPortBObs;

        /// <summary>
        /// Sends the question through the default messenger and returns at once; deletion happens
        /// later, in the callback, using the identifier captured by the lambda, and only if the
        /// message handler invokes that callback.
        /// </summary>
        private void DeleteConfirmation(DataVisualViewIdentifier identifier)
        {
            var message = new TelnoRenQuestionDialogMessage(
                "Delete calibration",
                "Are you sure you want to delete this calibration?",
                MessageBoxButton.YesNo,
                new NotificationMessageAction<MessageBoxResult>(string.Empty,
                    result =>
                    {
                        DeleteConfirmationCallback(result, identifier);
                    }));
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(message);
        }

        private void DeleteConfirmationCallback(MessageBoxResult result, DataVisualViewIdentifier identifier)
        {
            // Any result other than Yes, such as No, leaves the calibration untouched.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            _calibrationModel.Delete(identifier);
        }

        /// <summary>
        /// Maps one model snapshot to a progress view model. IsFinished needs exact equality: with
        /// ClicksNeededForCalibration of 4, three points give false, four give true, and five would
        /// give false again. The required click count is read when the item is transformed, so
        /// items already in the list are not recomputed if only that count changes.
        /// </summary>
        private ICalibrationProgressVM TransformCalibration(ViewCalibrationProgress viewCalibration)
        {
            return new CalibrationProgressVM
            {
                Identifier = viewCalibration.Identifier,
                Points = viewCalibration.Points.Count,
                IsFinished = viewCalibration.Points.Count == _calibrationModel.ClicksNeededForCalibration,
                IsSupported = CalibrationHelper.IsCalibrationSupported(viewCalibration.Identifier.CameraAngle),
                CanDelete = viewCalibration.CanDelete
            };
        }

        /// <summary>
        /// Does nothing when no layout is selected; otherwise picks the enabled angle mode with the
        /// highest ViewMode value and selects it.
        /// </summary>
        private void SwitchCameraLayoutForCalibration()
        {
            if (_multiViewVM.SelectedScreenLayout is null) return;
            
            // Ranking uses the integer value of ViewMode: with enabled modes whose values are 1
            // and 3, the one with 3 is chosen, and disabled modes are never considered.
            var accuracyScreenLayoutItemVm = _multiViewVM.AngleModes
                .Where(angle=>angle.IsEnabled)
                .MaxBy(item => (int)item.ViewMode);

            // A null result leaves the current layout unchanged.
            if (accuracyScreenLayoutItemVm is null) return;
            _multiViewVM.SelectedScreenLayout = accuracyScreenLayoutItemVm;
        }

        public void Dispose()
        {
            // Repeated calls return here, so disposing twice is a no-op.
            if(_isDisposed)
                return;
            try
            {
                // The group already holds each property helper through AddTo, so those helpers are
                // disposed here and then again explicitly below. The finally block sets the flag
                // even if a Dispose throws, so a later call will not retry.
                _cds?.Dispose();
                _isAutoCalibrationInProgressProp.Dispose();
                _autoDetectButtonTextProp.Dispose();
                _isCalibrationInProgressProp?.Dispose();
                _canSaveObs?.Dispose();
                _lastUpdateObs?.Dispose();
                _inCompareModeObs?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
