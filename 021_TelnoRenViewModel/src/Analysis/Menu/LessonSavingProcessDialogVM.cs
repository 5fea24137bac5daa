/*
 * Runs the wait dialog shown while a captured lesson is saved. The constructor subscribes to the
 * capture model's saving progress and state streams. Progress values are mirrored into Progress,
 * and the cancel command forwards to the model. When the state reaches Finished, the dialog closes
 * itself, loads the last finished lesson from the repository and hands it to the recording view
 * model for preview. Dispose releases both subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.WPF.VM;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.LessonCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Library;

namespace TelnoRen.ViewModel.Analysis.Menu
{
    public sealed class LessonSavingProcessDialogVM : ViewModelDialogBase, IProcessingPleaseWaitVM
    {
        readonly AnalysisLessonRecordingVM _analysisLessonRecordingVM;
        readonly LessonScreenCaptureModel _lessonScreenCaptureModel;
        readonly IDbRepository _repository;
        /// <summary>
        /// Holds both stream subscriptions so Dispose can release them together; until then the
        /// handlers keep running.
        /// </summary>
        readonly DisposableGroup _subscriptions = new();
        ICommand _cancelCommand;
        double _progress;
        bool _isDisposed;

        public LessonSavingProcessDialogVM(LessonScreenCaptureModel lessonScreenCaptureModel,
            AnalysisLessonRecordingVM analysisLessonRecordingVM, IDbRepository repository)
        {
            CanCancel = true;
            IsIndeterminate = false;
            Message = "Processing Lesson";

            _lessonScreenCaptureModel = lessonScreenCaptureModel;
            _analysisLessonRecordingVM = analysisLessonRecordingVM;
            _repository = repository;

            // Subscribing in the constructor means updates can arrive before the dialog is shown.
            _subscriptions.Add(
                _lessonScreenCaptureModel.SavingProgress.SubCatchLog(HandleProgress));
            _subscriptions.Add(
                _lessonScreenCaptureModel.State.SubCatchLog(HandleStateChanged));
        }

        public void Dispose()
        {
            // Repeated Dispose calls do nothing.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _subscriptions.Dispose();
            }
            finally
            {
                // Set in finally, so a throwing subscription still marks the object disposed and a
                // second call will not retry.
                _isDisposed = true;
            }
        }

        public Task RunAsync()
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);
        public bool CanCancel { get; set; }

        public double Progress
        {
            get => _progress;
            set => SetValue(ref _progress, value);
        }

        public string Message { get; set; }

        public string? SummaryMessage { get; set; }
        public event Action<WaitDialogViewMode> StateChanged;
        public double TotalItems { get; private set; }

        public bool Failed { get; private set; }

        public bool IsIndeterminate { get; }

        public bool ShowErrorReport { get; set; }

        public ReadOnlyObservableCollection<IImportExportErrorVM>? FailedItems => null;
        
        void Cancel()
        {
            // Only asks the model to stop saving; the dialog does not close here.
            _lessonScreenCaptureModel.CancelSaving();
        }

        private void HandleStateChanged(LessonCaptureStateEnum lessonCaptureStateEnum)
        {
            switch (lessonCaptureStateEnum)
            {
                // The saving stages keep the dialog open, so their progress and cancel stay shown.
                case LessonCaptureStateEnum.BufferSaving:
                case LessonCaptureStateEnum.WritingToDisk:
                case LessonCaptureStateEnum.WritingToDb:
                        break;
                case LessonCaptureStateEnum.Finished:
                    // Relies on the model setting LastFinishedLessonId before it reports Finished;
                    // a null id makes .Value throw.
                    HandleFinished(_lessonScreenCaptureModel.LastFinishedLessonId!.Value);
                    break;
                case LessonCaptureStateEnum.Idle:
                case LessonCaptureStateEnum.Initializing:
                case LessonCaptureStateEnum.Recording:
                case LessonCaptureStateEnum.Paused:
                case LessonCaptureStateEnum.Stopping:
                    break;
                default:
                    // Enum values outside the listed states throw here.
                    throw new ArgumentOutOfRangeException(nameof(lessonCaptureStateEnum), lessonCaptureStateEnum, null);
            }
        }

        private void HandleFinished(int i)
        {
            // The close request is raised before the lesson is read and the preview is shown.
            RaiseCloseDialog();

            // The lesson with id i is read inside a read-only repository call, and the same
            // repository is passed on to the new LessonVM.
            var lessonVM = new LessonVM(_repository.DoReadOnly(ctx => ctx.GetLessonFromId(i)), _repository);
            _analysisLessonRecordingVM.ShowLessonPreview(lessonVM);
        }

        private void HandleProgress(double obj)
        {
            // Each reported value replaces Progress through its setter, which calls SetValue.
            Progress = obj;
        }
    }
}
