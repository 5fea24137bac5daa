/*
 * Remembers the last active student and last opened take in the GUI settings and reopens them
 * later. Register subscribes to four sources. Student changes and take openings write the matching
 * id and save the settings. The first switch to Analysis mode, and every OpenPreviousSession
 * event, start a background restore. That restore makes the saved student active and then, if
 * enabled, opens the saved take in view port A. Dispose ends every subscription through the shared
 * group.
 */
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Workflow;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Workflow;

internal sealed class RuleReopenLastStudentAndTake : IWorkflowRule, IDisposable
{
    private readonly IActiveStudentService _activeStudentService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISettingsModel _settingsModel;
    private readonly IWorkSessionModel _workSessionModel;
    /// <summary>
    /// Collects every subscription made in Register, so disposing this one group detaches all four
    /// handlers together.
    /// </summary>
    private readonly DisposableGroup _cds = [];

    /// <summary>
    /// Set the first time Analysis mode is handled, so the startup restore runs at most once even
    /// if that path is reached again.
    /// </summary>
    private bool _hasRestoredOnStartup;

    public RuleReopenLastStudentAndTake(
        IActiveStudentService activeStudentService,
        IUnitOfWork unitOfWork,
        ISettingsModel settingsModel,
        IWorkSessionModel workSessionModel)
    {
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _workSessionModel = workSessionModel ?? throw new ArgumentNullException(nameof(workSessionModel));
    }

    public void Dispose() => _cds.Dispose();

    public void Register()
    {
        _cds.Add(Observable
            .FromEvent<Student>(h => _activeStudentService.ActiveStudentChanged += h, h => _activeStudentService.ActiveStudentChanged -= h)
            .Subscribe(OnActiveStudentChanged));

        _cds.Add(Observable
            .FromEvent<TakeOpenedEventArgs>(h => _workSessionModel.TakeOpened += h, h => _workSessionModel.TakeOpened -= h)
            .Subscribe(OnTakeOpened));

        // Take(1) ends this subscription after the first Analysis value, so later switches into
        // Analysis do not restore again; repeat restores go through OpenPreviousSession instead.
        _cds.Add(_workSessionModel.SessionMode
            .Where(mode => mode == SessionModeEnum.Analysis)
            .Take(1)
            .Subscribe(OnFirstAnalysisModeEntered));

        _cds.Add(Observable
            .FromEvent(h => _workSessionModel.OpenPreviousSession += h, h => _workSessionModel.OpenPreviousSession -= h)
            .Subscribe(_ => RestoreLastStudentAndTake()));
    }

    private void OnActiveStudentChanged(Student student)
    {
        // A null student leaves the stored id untouched, so the last real student can still be
        // restored.
        if (student == null)
            return;

        // A failed save is logged and swallowed, so the exception does not escape into the event
        // subscription.
        try
        {
            _settingsModel.Gui.LastStudentId = student.Id;
            _settingsModel.Gui.Save();
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to save last student ID");
        }
    }

    private void OnTakeOpened(TakeOpenedEventArgs? args)
    {
        if (args?.Take == null)
            return;

        try
        {
            _settingsModel.Gui.LastTakeId = args.Take.Id;
            _settingsModel.Gui.Save();
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to save last take ID");
        }
    }

    private void OnFirstAnalysisModeEntered(SessionModeEnum? sessionMode)
    {
        if (_hasRestoredOnStartup)
            return;

        _hasRestoredOnStartup = true;
        RestoreLastStudentAndTake();
    }

    private void RestoreLastStudentAndTake()
    {
        // Only this switch is checked on the caller's thread; ReopenLastTake is checked later
        // inside the background work.
        if (!_settingsModel.Gui.ReopenLastStudent)
            return;

        // The restore runs off the calling thread, and its exceptions are caught and logged inside
        // the task because nothing awaits it.
        Task.Run(async () =>
        {
            try
            {
                await RestoreLastStudentAndTakeAsync();
            }
            catch (Exception e)
            {
                Log.Model.Error(e, "Failed to restore last student/take on startup");
            }
        }).ForgetAsync();
    }

    private async Task RestoreLastStudentAndTakeAsync()
    {
        var guiSettings = _settingsModel.Gui;

        // Restore last student
        if (guiSettings.LastStudentId is { } studentId)
        {
            await RestoreLastStudentAsync(studentId);
        }

        // Restore last take (only if reopen last take is enabled)
        if (guiSettings.ReopenLastTake && guiSettings.LastTakeId is { } takeId)
        {
            await RestoreLastTakeAsync(takeId);
        }
    }

    private Task RestoreLastStudentAsync(int studentId)
    {
        // The read is synchronous, so the method returns an already completed task.
        var student = _unitOfWork.DoReadOnly(db => db.GetStudent(studentId));
        if (student == null)
        {
            Log.Model.Info($"Last student {studentId} no longer exists, skipping restore");
            return Task.CompletedTask;
        }

        // If the service raises ActiveStudentChanged here, OnActiveStudentChanged writes the same
        // id back and saves the settings again.
        _activeStudentService.ChangeActiveStudent(studentId);
        return Task.CompletedTask;
    }

    private async Task RestoreLastTakeAsync(int takeId)
    {
        var take = await _unitOfWork.DoReadOnlyAsync(db => db.GetTake(takeId));
        if (take == null)
        {
            Log.Model.Info($"Last take {takeId} no longer exists, skipping restore");
            return;
        }

        // The take reopens in the first view port (A, index 0); opening reads the take only, so
        // its saved settings are not rewritten at startup.
        await _workSessionModel.OpenTakeAsync(ViewPort.A, takeId);
    }
}
