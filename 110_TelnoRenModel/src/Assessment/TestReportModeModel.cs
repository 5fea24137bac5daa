/*
 * Backs report mode. Whenever the work model's session mode becomes Report, the active session's
 * takes are reloaded into an observable list. OpenTake loads one take with its data and publishes
 * it as the selected take. The selection starts as null and is replaced only by a successful open.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Assessment;

public sealed class TestReportModeModel : ITestReportModeModel
{
    private readonly IActiveStudentService _activeStudentService;
    private readonly ITakeGetModel _takeGetModel;
    private readonly SourceList<Take> _takes = new SourceList<Take>();
    public IObservableList<Take> Takes => _takes;
    private readonly DisposableGroup _cds = [];

    public INonBlockingObservable<ITakeWithData?> SelectedTake => _selectedTakeObs.CastToNonBlocking();
    /// <summary>
    /// Starts null, so subscribers see no take until one is opened.
    /// </summary>
    private readonly BehaviorSubject<ITakeWithData?> _selectedTakeObs = new(null);

    public TestReportModeModel(
        IActiveStudentService activeStudentService,
        ITakeGetModel takeGetModel,
        IWorkModel workModel)
    {
        _activeStudentService = activeStudentService;
        _takeGetModel = takeGetModel;

        // React to when session mode becomes report mode and load all takes for the active session
        _cds.Add(
            workModel.SessionMode
                .WhereNotNull()
                .Where(sessionMode => sessionMode == SessionModeEnum.Report)
                .Subscribe(GetAllTakesForCurrentSession)
        );
    }

    /// <summary>
    /// Each Report emission replaces the whole list: it is cleared and refilled from the active
    /// student service's current session. The mode value itself is not used.
    /// </summary>
    private void GetAllTakesForCurrentSession(SessionModeEnum sessionMode)
    {
        var takes = _takeGetModel.GetAllTakesForCurrentSession(_activeStudentService.ActiveSession);
        _takes.Clear();
        _takes.AddRange(takes);
    }

    public void OpenTake(Take take)
    {
        try
        {
            // Reloads the take by its ID so the published value carries its data and files.
            var takeWithData = _takeGetModel.OpenTakeWithData(take.Id);
            _selectedTakeObs.OnNext(takeWithData);
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, which leaves the previously selected take
            // published.
            Log.VM.Error(ex, "Failed to open take in report mode");
        }
    }

    public void Dispose()
    {
        _cds.Dispose();
        _takes.Dispose();
        _selectedTakeObs.Dispose();
    }
}
