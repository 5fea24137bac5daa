/*
 * Contract for lesson recording. Three commands start, pause and stop capture, and CanStopOrPause
 * and IsCapturePaused reflect the current state. Events tell listeners when recording starts,
 * pauses or ends. DialogActive is write-only, so callers can set it but never read it back.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IAnalysisLessonRecordingVM
    {
        event Action<ILessonPreviewDialogVM> ShowLessonPreviewDialog;
        bool DialogActive { set; }
        bool IsLessonRecordVisible { get; }
        bool IsLessonModeAvailable { get; set; }
        bool IsCapturePaused { get; set; }
        bool IsLessonPanelExpanded { get; set; }
        string Duration { get; }
        ICommand StartCaptureCommand { get; }
        ICommand PauseCaptureCommand { get; }
        ICommand StopCaptureCommand { get; }
        bool CanStopOrPause { get; }
        bool IsReady { get; set; }
        public event Action RecordingStarted;
        public event Action RecordingEnded;
        public event Action RecordingPaused;
        event Action<IProcessingPleaseWaitVM> ShowLessonSavingDialog;
    }
}
