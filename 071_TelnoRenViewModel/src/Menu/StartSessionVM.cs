using System;
using System.Linq;
using System.Reactive.Concurrency;

using MelraLin.DomainModel.Session;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Menu;

/// <summary>
/// Starts a work session from the main menu for the chosen user or group. The session type is
/// set before the active user or group changes, so handlers of that change already see the new
/// type; the work session starts last, and its session mode switches the main screen (TelnoRenVM).
/// </summary>
public sealed class StartSessionVM : IStartSessionVM
{
    private readonly IWorkModel _workModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly ISettingsModel _settingsModel;
    private readonly IMessageDialogService _messageDialogService;

    public StartSessionVM(IWorkModel workModel,
        IActiveStudentService activeStudentService,
        ISportActivityModel sportActivityModel,
        ISettingsModel settingsModel,
        IMessageDialogService messageDialogService)
    {
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
    }

    /// <summary>
    /// A debug setting can name a student whose analysis session starts as soon as the menu is
    /// up. The start is queued on the UI scheduler, so it runs after the menu and the main view
    /// model are built. The ID may be stale: an unknown student starts nothing.
    /// </summary>
    public void PreStartSwingSession()
    {
        int? studentId = _settingsModel.Debug?.PreStartStudentId;
        if (studentId == null)
        {
            return;
        }

        ThreadingDiscipline.UiScheduler.Schedule(() =>
        {
            try
            {
                StartSession(studentId, null, SessionModeEnum.Analysis);
            }
            catch (Exception e)
            {
                Log.VM.Error(e, $"Failed to pre-start a session for student {studentId}");
            }
        });
    }

    public void StartAnalysisSession(IStudentOrGroupVM userOrGroup)
    {
        ArgumentNullException.ThrowIfNull(userOrGroup);

        StartSession(userOrGroup.StudentID, userOrGroup.GroupID, SessionModeEnum.Analysis);
    }

    /// <summary>
    /// The test set's activities, in their order, become the active activities the assessment
    /// walks through; its name is stored with the recordings of the session.
    /// </summary>
    public void StartAssessmentSession(IStudentOrGroupVM userOrGroup, ITestSetVM testSet)
    {
        ArgumentNullException.ThrowIfNull(userOrGroup);
        ArgumentNullException.ThrowIfNull(testSet);

        if (testSet.Activities == null || testSet.Activities.Count == 0)
        {
            Log.VM.Warn($"Test set '{testSet.Name}' has no activities, cannot start assessment session");
            _messageDialogService.ShowInfoDialog("Test set is empty",
                                                 "Please add activities to the test set before starting an assessment");
            return;
        }

        StartSession(userOrGroup.StudentID, userOrGroup.GroupID, SessionModeEnum.Assessment,
                     () => _sportActivityModel.SetAssessmentActivities(
                         testSet.Name,
                         testSet.Activities
                                .OrderBy(item => item.Order)
                                .Select(item => new ActivityWithOrder(item.Activity, item.Order))
                                .ToList()));
    }

    /// <summary>
    /// A student takes precedence over a group. The active student service refuses an unknown
    /// student and an empty or unknown group; then no session starts.
    /// </summary>
    private void StartSession(int? studentId, int? groupId, SessionModeEnum sessionMode, Action beforeStart = null)
    {
        bool analysis = sessionMode == SessionModeEnum.Analysis;

        if (studentId is { } sid)
        {
            _activeStudentService.CurrentSessionType = analysis ? SessionTypeEnum.AnalysisOneGolfer : SessionTypeEnum.DrillOneGolfer;
            _activeStudentService.ChangeActiveStudent(sid);

            if (_activeStudentService.ActiveStudent?.Id != sid)
            {
                Log.VM.Warn($"Student {sid} was not found, cannot start session");
                return;
            }
        }
        else if (groupId is { } gid)
        {
            _activeStudentService.CurrentSessionType = analysis ? SessionTypeEnum.AnalysisGroupCapture : SessionTypeEnum.DrillGroupCapture;
            _activeStudentService.ChangeActiveStudentGroup(gid);

            if (_activeStudentService.ActiveStudentGroup?.Id != gid)
            {
                Log.VM.Warn($"Group {gid} is empty or was not found, cannot start session");
                _messageDialogService.ShowInfoDialog("Group is empty",
                                                     "Please add users to the group before starting a new session");
                return;
            }
        }
        else
        {
            Log.VM.Warn("Neither a user nor a group was given, cannot start session");
            return;
        }

        beforeStart?.Invoke();

        Log.VM.Info($"Starting {sessionMode} session ({_activeStudentService.CurrentSessionType})");
        _workModel.StartWorkSession(sessionMode);
    }
}
