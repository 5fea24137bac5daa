/*
 * Drives a recording session. It exposes the current mode and activity, the trigger and its
 * countdown, and the take count against an optional target. Commands start, skip or redo the
 * current activity, go to or skip the next one, end the session, switch athletes, open the report,
 * and toggle the countdown options or the how-to popup. OnViewReportRequested is raised for
 * listeners that open the report.
 */
using MelraLin.DomainModel.Core;

using TelnoRen.Model.Interfaces.Assessment;

using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface IRecordingVM
{
    RecordingModeEnum CurrentMode { get; }
    ActivityEnum CurrentActivity { get; }
    string CurrentActivityName { get; }
    bool CanTrigger { get; }

    TimeSpan CountdownTimeLeft { get; }
    string NextActivityName { get; }
    string RecordingTriggerDescription { get; }
    string RecordingTriggerTooltip { get; }
    bool IsCountdownTrigger { get; }
    bool ShowCountdownOptions { get; }
    bool ShowNewAthleteOption { get; }

    int CurrentTakeCount { get; }
    /// <summary>
    /// Nullable, so a session can have no target take count.
    /// </summary>
    int? TargetTakeCount { get; }

    string TakeCountDisplay { get; }
    bool HasReachedTarget { get; }

    ICaptureOptionsVM CaptureOptions { get; }

    ICountdownOptionEntryVm CountdownOptionSelected { get; set; }

    ICommand StartCurrentCommand { get; }
    ICommand SkipCurrentCommand { get; }
    ICommand RedoCurrentCommand { get; }
    ICommand GoToNextCommand { get; }
    ICommand SkipNextCommand { get; }
    ICommand EndSessionCommand { get; }
    ICommand NewAthleteCommand { get; }
    ICommand NextAthleteCommand { get; }
    ICommand ViewReportCommand { get; }
    ICommand ToggleCountdownOptionsCommand { get; }

    bool ShowHowToPopup { get; set; }
    ICommand ToggleHowToPopupCommand { get; }

    event Action OnViewReportRequested;
}
