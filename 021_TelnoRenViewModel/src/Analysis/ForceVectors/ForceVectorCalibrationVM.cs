/*
 * Adapts a force-vector calibration model for the UI. Change sets for viewports A and B are turned
 * into per-calibration progress items, moved to the UI dispatcher and bound into read-only
 * collections. Status, save availability, last update and compare mode are mirrored as reactive
 * properties. When the status reports InProgress, the camera layout switches to the enabled angle
 * mode with the highest view mode. Commands forward start, cancel and finish to the model, while
 * delete first asks a yes/no question through the messenger. Every subscription is owned by one
 * composite disposable that Dispose releases.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Analysis.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.ForceVectors;

namespace TelnoRen.ViewModel.Analysis.ForceVectors;

public class ForceVectorCalibrationVM : ReactiveObject, IForceVectorCalibrationVM, IDisposable
{
    private readonly CompositeDisposable _cds = new();
    /// <summary>
    /// Track whether each viewport's bound collection is non-empty; only the pipelines set them, on
    /// the UI dispatcher.
    /// </summary>
    private bool _hasViewPortAData;

    private bool _hasViewPortBData;
    private bool _isDisposed;
    private readonly IForceVectorCalibrationModel _calibrationModel;
    private readonly ReadOnlyObservableCollection<ICalibrationProgressVM> _calibrationProgressViewPortAObs;

    private readonly ReadOnlyObservableCollection<ICalibrationProgressVM> _calibrationProgressViewPortBObs;

    private readonly ObservableAsPropertyHelper<bool> _isInProgressObs;
    private readonly ObservableAsPropertyHelper<bool> _canSaveObs;
    private readonly ObservableAsPropertyHelper<DateTime> _lastUpdateObs;
    private readonly ObservableAsPropertyHelper<bool> _inCompareModeObs;
    private readonly IMultiViewVM _multiViewVm;

    public ForceVectorCalibrationVM(
        IForceVectorCalibrationModel calibrationModel,
        IAnalysisViewModeModel analysisViewModeModel,
        IMultiViewVM multiViewVM,
        ISchedulers schedulers)
    {
        _calibrationModel = calibrationModel;
        _multiViewVm = multiViewVM;
        // Transform runs before ObserveOn, so item view models are built on the model's thread and
        // only binding and flag updates reach the dispatcher. Bind must come before ToCollection
        // so the collection applies each change set; ToCollection then yields the full list for
        // the emptiness check.
        calibrationModel.CalibrationProgressViewPortA.Connect()
            .Transform(TransformCalibration)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _calibrationProgressViewPortAObs)
            .ToCollection()
            .Do(calibration => { HasViewPortAData = calibration.Any(); })
            .SubCatchLog()
            .AddTo(_cds);

        calibrationModel.CalibrationProgressViewPortB.Connect()
            .Transform(TransformCalibration)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _calibrationProgressViewPortBObs)
            .ToCollection()
            .Do(calibration => { HasViewPortBData = calibration.Any(); })
            .SubCatchLog()
            .AddTo(_cds);

        _inCompareModeObs = analysisViewModeModel.AnalysisViewMode
            .Select(viewMode => viewMode == ViewMode.Compare)
            .ToProperty(this, vm => vm.InCompareMode)
            .AddTo(_cds);

        // Every InProgress emission repeats the layout switch; other statuses are filtered out
        // here.
        calibrationModel.CalibrationStatus
            .Where(status => status == CalibrationStatusEnum.InProgress)
            .ObserveOn(schedulers.UiDispatcher)
            .Subscribe(_ => SwitchCameraLayoutForCalibration())
            .AddTo(_cds);

        // Any status other than Stopped counts as in progress, not only InProgress.
        _isInProgressObs = calibrationModel.CalibrationStatus
            .Select(w => w != CalibrationStatusEnum.Stopped)
            .ToProperty(this, vm => vm.IsInProgress)
            .AddTo(_cds);
        _canSaveObs = calibrationModel.CanSave
            .ToProperty(this, vm => vm.CanSave)
            .AddTo(_cds);
        _lastUpdateObs = calibrationModel.LastUpdate
            .ToProperty(this, vm => vm.LastUpdate)
            .AddTo(_cds);
    }

    public bool CanSave => _canSaveObs.Value;
    public bool IsInProgress => _isInProgressObs.Value;
    public DateTime LastUpdate => _lastUpdateObs.Value;

    public bool HasViewPortAData
    {
        get => _hasViewPortAData;
        private set => this.RaiseAndSetIfChanged(ref _hasViewPortAData, value);
    }

    public bool HasViewPortBData
    {
        get => _hasViewPortBData;
        private set => this.RaiseAndSetIfChanged(ref _hasViewPortBData, value);
    }

    public bool InCompareMode => _inCompareModeObs.Value;

    /// <summary>
    /// Each read of a command property builds a new command object that forwards to the model.
    /// </summary>
    public ICommand Start => new DelegateCommand(() => { _calibrationModel.Start(); });
    public ICommand Cancel => new DelegateCommand(() => { _calibrationModel.Cancel(); });
    public ICommand Save => new DelegateCommand(() => { _calibrationModel.Finish(); });
    /// <summary>
    /// The command parameter is the identifier of the calibration to delete.
    /// </summary>
    public ICommand Delete => new DelegateCommand<ForceVectorIdentifier>(DeleteConfirmation);
    public ReadOnlyObservableCollection<ICalibrationProgressVM> CalibrationProgressViewPortA =>
        _calibrationProgressViewPortAObs;

    public ReadOnlyObservableCollection<ICalibrationProgressVM> CalibrationProgressViewPortB =>
        _calibrationProgressViewPortBObs;

    /// <summary>
    /// Nothing is deleted here; the question message carries a callback with the identifier
    /// captured, and deletion happens only when a receiver invokes that callback.
    /// </summary>
    private void DeleteConfirmation(ForceVectorIdentifier identifier)
    {
        var deleteMessage = new TelnoRenQuestionDialogMessage(
            "Delete calibration",
            "Are you sure you want to delete this calibration?",
            MessageBoxButton.YesNo,
            new NotificationMessageAction<MessageBoxResult>(string.Empty,
                result => DeleteConfirmationCallback(result, identifier)));
        Messenger.Default.Send(deleteMessage);
    }

    private void DeleteConfirmationCallback(MessageBoxResult result, ForceVectorIdentifier identifier)
    {
        // No, or any other result besides Yes, leaves the calibration untouched.
        if (result != MessageBoxResult.Yes)
            return;

        _calibrationModel.Delete(identifier);
    }

    /// <summary>
    /// IsFinished uses equality: with ClicksNeededForCalibration 4, four points give true and three
    /// give false.
    /// </summary>
    private ICalibrationProgressVM TransformCalibration(ForceVectorCalibrationProgress calibration)
    {
        return new CalibrationProgressVM()
        {
            Identifier = calibration.Identifier,
            Points = calibration.Points.Count,
            IsFinished = calibration.Points.Count == _calibrationModel.ClicksNeededForCalibration,
            IsSupported = ForceVectorCalibrationHelper.IsCalibrationSupported(calibration.Identifier.CameraAngle),
            CanDelete = calibration.CanDelete
        };
    }

    /// <summary>
    /// Chooses the enabled angle mode with the largest integer ViewMode; it does nothing when no
    /// layout is selected or no mode is enabled.
    /// </summary>
    private void SwitchCameraLayoutForCalibration()
    {
        if (_multiViewVm.SelectedScreenLayout == null)
            return;

        var angle = _multiViewVm.AngleModes
            .Where(angle => angle.IsEnabled)
            .MaxBy(item => (int) item.ViewMode);

        if (angle == null)
            return;

        _multiViewVm.SelectedScreenLayout = angle;
    }

    /// <summary>
    /// The flag is set in finally, so a later call returns at once even if a dispose threw. The
    /// property helpers were also added to _cds, so their own Dispose calls repeat that release.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _cds?.Dispose();
            _isInProgressObs?.Dispose();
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
