/*
 * Turns a calibration model's reactive streams into bindable view-model state for two view ports.
 * The constructor subscribes to the model, moves changes onto the UI dispatcher, turns each view
 * port's progress entries into ICalibrationProgressVM items, and exposes status and flags as
 * read-only properties. Calibration status also has side effects: it switches the multi-view
 * layout and changes hit testing and transparency on the motion capture view port. Commands
 * forward to the model, and a delete first sends a confirmation dialog, calling the model only on
 * Yes. All subscriptions go into one group that Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;

public partial class CalibrationVM : ReactiveObject, ICalibrationVM, IDisposable
{
    private bool _isDisposed;
    private readonly ICalibrationModel _calibrationModel;

    private readonly ReadOnlyObservableCollection<ICalibrationProgressVM>
        _calibrationProgressViewPortAObs;

    private readonly ReadOnlyObservableCollection<ICalibrationProgressVM>
        _calibrationProgressViewPortBObs;

    private readonly ObservableAsPropertyHelper<bool> _isCalibrationInProgressProp;
    private readonly ObservableAsPropertyHelper<bool> _canSaveObs;
    private readonly ObservableAsPropertyHelper<DateTime> _lastUpdateObs;
    private readonly ObservableAsPropertyHelper<bool> _inCompareModeObs;
    private readonly IMultiViewVM _multiViewVM;
    private readonly ObservableAsPropertyHelper<bool> _isAutoCalibrationInProgressProp;
    private readonly ObservableAsPropertyHelper<string> _autoDetectButtonTextProp;
    private readonly ObservableAsPropertyHelper<bool> _showCalibrationChangedBannerProp;

    /// <summary>
    /// Every subscription and property helper made in the constructor is added here through AddTo,
    /// so one Dispose call ends them together.
    /// </summary>
    private readonly DisposableGroup _cds = new DisposableGroup();
    /// <summary>
    /// Set on the UI dispatcher by QueryWhenChanged: true while the view port's source list holds
    /// at least one entry, false once it is empty.
    /// </summary>
    [Reactive] public partial bool HasViewPortAData { get; private set; }
    [Reactive] public partial bool HasViewPortBData { get; private set; }

    public CalibrationVM(ICalibrationModel calibrationModel, IAnalysisViewModeModel analysisViewModeModel,
        IMotionCaptureViewPortModel motionCaptureViewPortModel, IMultiViewVM multiViewVM, ISchedulers schedulers)
    {
        _calibrationModel = calibrationModel;
        _multiViewVM = multiViewVM;

        //progress for View Port A

        calibrationModel.CalibrationProgressViewPortA.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .QueryWhenChanged(items => items.Count > 0)
            .SubCatchLog(any => { HasViewPortAData = any; })
            .AddTo(_cds);

        //progress for View Port B

        calibrationModel.CalibrationProgressViewPortB.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .QueryWhenChanged(items => items.Count > 0)
            .SubCatchLog(any => { HasViewPortBData = any; })
            .AddTo(_cds);

        // This Connect is a separate subscription from the one that sets HasViewPortAData.
        // TransformCalibration runs before ObserveOn, so only applying the change set to the bound
        // collection happens on the UI dispatcher. Bind(out) assigns the readonly field, which is
        // only possible here in the constructor.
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

        // Only ViewMode.Compare makes InCompareMode true; every other mode gives false.
        _inCompareModeObs = analysisViewModeModel.AnalysisViewMode
                .Select(viewMode => viewMode is ViewMode.Compare)
                .ToProperty(this, vm => vm.InCompareMode)
                .AddTo(_cds);

        // Automatic and Manual both switch to a calibration layout and make the view port
        // transparent and not hit-testable. Any other status, including NotStarted, restores hit
        // testing and turns transparency off.
        calibrationModel.CalibrationStatus.ObserveOn(schedulers.UiDispatcher).Subscribe(status =>
        {
            try
            {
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
            }
            catch (ObjectDisposedException ex)
            {
                // View port model can be disposed while the final calibration status event is still
                // being delivered. Avoid crashing the app for that benign shutdown ordering issue.
                Log.VM.Warn(ex, "Ignoring calibration status change delivered after the motion capture view port model was disposed");
            }
        }).AddTo(_cds);

        // Any status other than NotStarted counts as in progress, so Automatic and Manual both set
        // IsInProgress.
        _isCalibrationInProgressProp = calibrationModel.CalibrationStatus
            .Select(w => w != CalibrationStatusEnum.NotStarted)
            .ToProperty(this, vm => vm.IsInProgress)
            .AddTo(_cds);

        _isAutoCalibrationInProgressProp = calibrationModel.CalibrationStatus
            .Select(w => w == CalibrationStatusEnum.Automatic)
            .ToProperty(this, vm => vm.IsAutoCalibrationInProgress)
            .AddTo(_cds);

        // Built from the IsAutoCalibrationInProgress property rather than from the model stream,
        // so the button text changes only after that property has updated.
        _autoDetectButtonTextProp = this.WhenAnyValue(vm => vm.IsAutoCalibrationInProgress)
            .Select(res => res ? "Auto-detection in progress..." : "Autodetect")
            .ToProperty(this, vm => vm.AutoDetectButtonText)
            .AddTo(_cds);

        _canSaveObs = calibrationModel.CanSave
            .ToProperty(this, vm => vm.CanSave)
            .AddTo(_cds);

        _lastUpdateObs = calibrationModel.LastUpdate
            .ToProperty(this, vm => vm.LastUpdate)
            .AddTo(_cds);

        _showCalibrationChangedBannerProp = calibrationModel.CalibrationChangedSinceCapture
            .ToProperty(this, vm => vm.ShowCalibrationChangedBanner)
            .AddTo(_cds);
    }

    public bool CanSave => _canSaveObs.Value;
    public bool IsInProgress => _isCalibrationInProgressProp.Value;

    public bool IsAutoCalibrationInProgress => _isAutoCalibrationInProgressProp.Value;
    public string AutoDetectButtonText => _autoDetectButtonTextProp.Value;

    public DateTime LastUpdate => _lastUpdateObs.Value;
    public bool ShowCalibrationChangedBanner => _showCalibrationChangedBannerProp.Value;
    public bool InCompareMode => _inCompareModeObs.Value;

    /// <summary>
    /// Each read of this property creates a new ReactiveCommand; the command only forwards to the
    /// model.
    /// </summary>
    public System.Windows.Input.ICommand StartAutomaticCalibration =>
        ReactiveCommand.Create(() => { _calibrationModel.StartAutomaticCalibration(); });

    public System.Windows.Input.ICommand StartManualCalibration =>
        ReactiveCommand.Create(() => { _calibrationModel.StartManualCalibration(); });

    /// <summary>
    /// Cancel calls ResetProgress and Save calls Finish. CanSave is exposed as its own property and
    /// is not attached to either command.
    /// </summary>
    public System.Windows.Input.ICommand Cancel => ReactiveCommand.Create(() => { _calibrationModel.ResetProgress(); });
    public System.Windows.Input.ICommand Save => ReactiveCommand.Create(() => { _calibrationModel.Finish(); });

    /// <summary>
    /// The command parameter identifies the view whose calibration should be deleted; execution
    /// only opens the confirmation.
    /// </summary>
    public System.Windows.Input.ICommand Delete => ReactiveCommand.Create<DataVisualViewIdentifier>(DeleteConfirmation);

    public ReadOnlyObservableCollection<ICalibrationProgressVM> CalibrationProgressViewPortA =>
        _calibrationProgressViewPortAObs;

    public ReadOnlyObservableCollection<ICalibrationProgressVM> CalibrationProgressViewPortB =>
        _calibrationProgressViewPortBObs;


    private void DeleteConfirmation(DataVisualViewIdentifier identifier)
    {
        // The callback captures identifier, so the answer applies to the view that asked for the
        // delete.
        var dialog = new TelnoRenQuestionDialogMessage("Delete calibration",
            "Are you sure you want to delete this calibration?", MessageBoxButton.YesNo, new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(string.Empty, result => DeleteConfirmationCallback(result, identifier)));

        // Whichever recipient handles this message on the default messenger shows the dialog and
        // invokes the callback with the user's answer.
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(dialog);
    }

    private void DeleteConfirmationCallback(MessageBoxResult result, DataVisualViewIdentifier identifier)
    {
        // Any result other than Yes leaves the calibration untouched.
        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        _calibrationModel.Delete(identifier);
    }

    /// <summary>
    /// Builds one item view model from a model entry. IsFinished is an equality test: with
    /// ClicksNeededForCalibration at 4, four points give true, while three or five give false.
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
    /// Leaves the layout unchanged when no screen layout is selected or no angle mode is enabled.
    /// </summary>
    private void SwitchCameraLayoutForCalibration()
    {
        if (_multiViewVM.SelectedScreenLayout == null)
        {
            return;
        }

        // Picks the enabled angle mode with the highest ViewMode value. For example, if enabled
        // modes have values 1 and 3, the one with 3 is chosen. The null check covers the case
        // where no modes are enabled.
        var single = _multiViewVM.AngleModes.Where(angle => angle.IsEnabled).MaxBy(item => (int)item.ViewMode);
        if (single == null)
        {
            return;
        }

        _multiViewVM.SelectedScreenLayout = single;
    }

    public void Dispose()
    {
        // Repeated calls return at once.
        if (_isDisposed)
        {
            return;
        }
        
        try
        {
            // The group is disposed first, which ends all subscriptions; then each property helper
            // is disposed directly.
            _cds?.Dispose();
            _isAutoCalibrationInProgressProp.Dispose();
            _autoDetectButtonTextProp.Dispose();
            _isCalibrationInProgressProp?.Dispose();
            _canSaveObs?.Dispose();
            _lastUpdateObs?.Dispose();
            _inCompareModeObs?.Dispose();
            _showCalibrationChangedBannerProp?.Dispose();
        }
        finally
        {
            // Setting the flag in finally marks the object disposed even if one of the Dispose
            // calls throws, so a later call does not try again.
            _isDisposed = true;
        }
    }
}
