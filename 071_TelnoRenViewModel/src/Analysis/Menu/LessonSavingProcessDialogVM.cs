/*
 * Drives a progress dialog from a lesson capture model while a recording is saved. The constructor
 * subscribes to the model's saving progress, which is copied into Progress, and to its state
 * stream. Failure, abort or error closes the dialog; on success it also loads the saved lesson and
 * hands it to the recording view model for preview. Cancel only asks the model to stop, so closing
 * still depends on the state stream. Dispose ends both subscriptions.
 */
using System;
using System.Threading.Tasks;
using TelnoRen.Model.LessonCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Library;

namespace TelnoRen.ViewModel.Analysis.Menu;

/// <summary>
/// Shows the progress while a recorded lesson is being saved
/// </summary>
public sealed class LessonSavingProcessDialogVM : ViewModelDialogBase, IProcessingPleaseWaitVM
{
    /// <summary>
    /// Holds both model subscriptions so Dispose can end them together.
    /// </summary>
    readonly DisposableGroup _subscriptions = new();

    readonly AnalysisLessonRecordingVM _analysisLessonRecordingVM;
    readonly ILessonScreenCaptureModel _lessonScreenCaptureModel;
    readonly IUnitOfWork _unitOfWork;

    ICommand? _cancelCommand;
    double _progress;
    string? _message;
    bool _isDisposed;

    public LessonSavingProcessDialogVM(ILessonScreenCaptureModel lessonScreenCaptureModel, AnalysisLessonRecordingVM analysisLessonRecordingVM, IUnitOfWork unitOfWork)
    {
        CanCancel = true;
        IsIndeterminate = false;
        _lessonScreenCaptureModel = lessonScreenCaptureModel;
        _analysisLessonRecordingVM = analysisLessonRecordingVM;
        _unitOfWork = unitOfWork;
        _subscriptions.Add(_lessonScreenCaptureModel.SavingProgress.SubCatchLog(HandleProgress));
        _subscriptions.Add(_lessonScreenCaptureModel.State.SubCatchLog(HandleStateChanged));

        UpdateLocalizedStrings();
        Loc.Service.CultureChanged += (_, _) => UpdateLocalizedStrings();
    }
    
    private void UpdateLocalizedStrings()
    {
        Message =
            Loc.Service.GetString("Dialog.Lesson.Message.Processing");
    }
    
    public void Dispose()
    {
        // Repeated calls do nothing; the flag is set in finally, so a dispose that throws is not
        // retried.
        if (_isDisposed)
            return;

        try
        {
            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Throws when called; this dialog is driven by the model's streams instead.
    /// </summary>
    public Task RunAsync()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Created on first read and then reused.
    /// </summary>
    public ICommand CancelCommand { get => _cancelCommand ?? (_cancelCommand = ReactiveCommand.Create(Cancel)); }

    public bool CanCancel { get; set; }

    public double Progress { get => _progress; set => this.RaiseAndSetIfChanged(ref _progress, value); }

    public string? Message { get => _message; set => this.RaiseAndSetIfChanged(ref _message, value); }

    public string SummaryMessage { get; set; }

    public event Action<WaitDialogViewMode>? StateChanged;

    public double TotalItems { get; private set; }

    public bool Failed { get; private set; }

    public bool IsIndeterminate { get; }

    public bool ShowErrorReport { get; set; }

    public ReadOnlyObservableCollection<IImportExportErrorVM> FailedItems => null;

    void Cancel()
    {
        _lessonScreenCaptureModel.CancelSaving();
    }

    private void HandleStateChanged(LessonCaptureStateEnum lessonCaptureStateEnum)
    {
        switch (lessonCaptureStateEnum)
        {
            // Failure, abort and error just close the dialog; enum values not listed here throw.
            case LessonCaptureStateEnum.SavingAborted:
            case LessonCaptureStateEnum.Error:
            case LessonCaptureStateEnum.SavingFailed:
                RaiseCloseDialog();
                break;
            case LessonCaptureStateEnum.SavingFinished:
                // A SavingFinished state is expected to come with LastFinishedLessonId set; the
                // null-forgiving Value throws if it is missing.
                HandleFinished(_lessonScreenCaptureModel.LastFinishedLessonId!.Value);
                break;
            // States before and during saving need no action; progress arrives on its own stream.
            case LessonCaptureStateEnum.Stopped:
            case LessonCaptureStateEnum.Starting:
            case LessonCaptureStateEnum.Started:
            case LessonCaptureStateEnum.Paused:
            case LessonCaptureStateEnum.Saving:
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(lessonCaptureStateEnum), lessonCaptureStateEnum, null);
        }
    }

    /// <summary>
    /// Closes the dialog first, then reads the lesson with the given id through a read-only unit of
    /// work. It wraps the lesson in a LessonVM that shares the same unit of work and opens its
    /// preview.
    /// </summary>
    void HandleFinished(int i)
    {
        RaiseCloseDialog();
        LessonVM lessonVM = new(_unitOfWork.DoReadOnly(ctx => ctx.GetLessonFromId(i)), _unitOfWork);
        _analysisLessonRecordingVM.ShowLessonPreview(lessonVM);
    }

    void HandleProgress(double obj)
    {
        Progress = obj;
    }
}
