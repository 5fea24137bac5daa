/*
 * Implements IAnalysisLessonRecordingVM as a passive stub. IsLessonRecordVisible is always true.
 * Duration and the three commands are never assigned and stay null, the flags are plain
 * auto-properties, and no event is ever raised.
 */
namespace TelnoRen.ViewModel.Design;

using global::TelnoRen.ViewModel.Interfaces;
using System;
using System.Windows.Input;

public sealed class AnalysisLessonRecordingDesignVM : IAnalysisLessonRecordingVM
{
    public event Action RecordingStarted;
    public event Action RecordingEnded;

    public event Action RecordingPaused;
    public event Action<ILessonPreviewDialogVM>? ShowLessonPreviewDialog;
    public event Action<IProcessingPleaseWaitVM>? ShowLessonSavingDialog;
    public bool DialogActive { get; set; }

    public bool IsLessonRecordVisible => true;
    public bool IsLessonModeAvailable { get; set; }
    public bool IsCapturePaused { get; set; }
    public bool IsCaptureChecked { get; set; }
    public bool IsLessonPanelExpanded { get; set; }

    public string Duration { get; private set; }

    public ICommand StartCaptureCommand { get; private set; }

    public ICommand PauseCaptureCommand { get; private set; }
    public ICommand StopCaptureCommand { get; private set; }


    public bool CanStopOrPause { get; private set; }

    public bool IsReady { get; set; }

    /// <summary>
    /// The body holds only an empty statement, so every member keeps its default value.
    /// </summary>
    public AnalysisLessonRecordingDesignVM()
    {
        ;
    }
}
