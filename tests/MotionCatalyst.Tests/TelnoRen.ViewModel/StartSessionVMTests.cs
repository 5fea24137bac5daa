/*
 * Runs StartSessionVM against a freshly created and seeded SQLite database and a real
 * ActiveStudentService, while the work model, sport/activity model, settings and dialogs are fakes
 * whose recorded calls the tests inspect. Each test adds its students or groups through the unit
 * of work and calls one start method with a faked student-or-group item. It then checks which user
 * or group became active, the session type, and the modes passed to StartWorkSession.
 */
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Menu;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// The main menu starts an Analysis or an Assessment session for the chosen user or group through StartSessionVM,
/// over the program's SQLite database and its ActiveStudentService; the work model (whose session mode switches the main
/// screen), the sport/activity model and the message dialogs are recording doubles.
/// </summary>
public sealed class StartSessionVMTests : IDisposable
{
    private readonly TestDatabase _db;
    private readonly ActiveStudentService _activeStudent;
    private readonly IWorkModel _work = Fake.Of<IWorkModel>();
    private readonly ISportActivityModel _sports = Fake.Of<ISportActivityModel>();
    private readonly IMessageDialogService _dialogs = Fake.Of<IMessageDialogService>();
    /// <summary>
    /// Handed to the view model as the faked settings' Debug value, so a test can still set
    /// PreStartStudentId after the view model exists.
    /// </summary>
    private readonly DebugSettings _debug = new();
    private readonly StartSessionVM _vm;
    /// <summary>
    /// Id of the first instructor in the seeded database; every student and group the tests add
    /// belongs to this instructor.
    /// </summary>
    private readonly int _instructorId;

    public StartSessionVMTests()
    {
        // Loggers, localization and the UI scheduler must exist before the database, service or
        // view model is created.
        VmTestEnvironment.Init();
        _db = new TestDatabase();
        _instructorId = _db.UnitOfWork.DoReadOnly(ctx => ctx.Instructors.First().Id);
        // The service needs an active instructor so that the students and groups added under
        // _instructorId are ones it can activate.
        _activeStudent = new ActiveStudentService(_db.UnitOfWork) { ActiveInstructorId = _instructorId };
        _vm = new StartSessionVM(_work, _activeStudent, _sports, Fake.Of<ISettingsModel>(("Debug", _debug)), _dialogs);
    }

    public void Dispose()
    {
        // The service was built on the database's unit of work, so it is disposed before the
        // database clears its SQLite pools and deletes its folder.
        _activeStudent.Dispose();
        _db.Dispose();
    }

    private int AddStudent(string firstName) => _db.UnitOfWork.Do(ctx =>
    {
        var student = new Student { FirstName = firstName, LastName = "Test" };
        ctx.AddStudentToInstructor(_instructorId, student);
        // The id is read after the add, inside the same unit of work, and returned to the test.
        return student.Id;
    });

    private int AddGroup(string name, params int[] studentIds) => _db.UnitOfWork.Do(ctx =>
    {
        // Creates the group under the test instructor, then attaches the given students; with no
        // ids the group stays empty, as EmptyGroup_TellsTheUserAndStartsNothing needs.
        var group = ctx.AddGroupToInstructor(_instructorId, new StudentGroup { Name = name })!;
        ctx.AddStudentsToGroup(group.Id, studentIds.Select(id => ctx.GetStudent(id)).ToList());
        return group.Id;
    });

    /// <summary>
    /// Each fake is given only the id and the matching IsStudent or IsGroup flag.
    /// </summary>
    private static IStudentOrGroupVM Student(int id) => Fake.Of<IStudentOrGroupVM>(("StudentID", (int?)id), ("IsStudent", true));
    private static IStudentOrGroupVM Group(int id) => Fake.Of<IStudentOrGroupVM>(("GroupID", (int?)id), ("IsGroup", true));

    /// <summary>
    /// The session mode passed as the first argument of each recorded StartWorkSession call, in
    /// call order; an empty list means no session was started.
    /// </summary>
    private List<SessionModeEnum> StartedSessions =>
        Fake.Of(_work).Calls.Where(c => c.Name == nameof(IWorkModel.StartWorkSession)).Select(c => (SessionModeEnum)c.Args[0]!).ToList();

    private static ITestSetVM TestSet(string name, params (ActivityEnum Activity, int Order)[] activities) =>
        Fake.Of<ITestSetVM>(("Name", name),
                            ("Activities", activities.Select(a => Fake.Of<IActivitySelectableItem>(("Activity", a.Activity), ("Order", a.Order))).ToList()));

    [Fact]
    public void AnalysisSession_ForAStudent_MakesThemActiveAndStartsAnAnalysisWorkSession()
    {
        int ada = AddStudent("Ada");

        _vm.StartAnalysisSession(Student(ada));

        Assert.Equal(ada, _activeStudent.ActiveStudent?.Id);
        Assert.Equal(SessionTypeEnum.AnalysisOneGolfer, _activeStudent.CurrentSessionType);
        Assert.Equal([SessionModeEnum.Analysis], StartedSessions);
    }

    [Fact]
    public void AssessmentSession_ForAGroup_LoadsTheTestSetInOrderAndStartsAnAssessmentWorkSession()
    {
        int ada = AddStudent("Ada"), bob = AddStudent("Bob");
        int group = AddGroup("Squad", ada, bob);
        // Given out of order (GolfSwing 2 before CounterMovementJump 1); the assertion below
        // expects them sorted by Order ascending.
        var activities = new[] { (ActivityEnum.GolfSwing, 2), (ActivityEnum.CounterMovementJump, 1) };

        _vm.StartAssessmentSession(Group(group), TestSet("Spring test", activities));

        Assert.Equal(group, _activeStudent.ActiveStudentGroup?.Id);
        Assert.Equal(SessionTypeEnum.DrillGroupCapture, _activeStudent.CurrentSessionType);
        var set = Assert.Single(Fake.Of(_sports).Calls, c => c.Name == nameof(ISportActivityModel.SetAssessmentActivities));
        Assert.Equal("Spring test", set.Args[0]);
        Assert.Equal([new ActivityWithOrder(ActivityEnum.CounterMovementJump, 1), new ActivityWithOrder(ActivityEnum.GolfSwing, 2)],
                     ((IEnumerable<ActivityWithOrder>)set.Args[1]!).ToList());
        Assert.Equal([SessionModeEnum.Assessment], StartedSessions);
    }

    [Fact]
    public void EmptyGroup_TellsTheUserAndStartsNothing()
    {
        int group = AddGroup("Nobody");

        _vm.StartAnalysisSession(Group(group));

        Assert.Empty(StartedSessions);
        Assert.Null(_activeStudent.ActiveStudentGroup);
        Assert.Contains(Fake.Of(_dialogs).Calls, c => c.Name == nameof(IMessageDialogService.ShowInfoDialog));
    }

    [Fact]
    public void TestSetWithoutActivities_StartsNoAssessment()
    {
        int ada = AddStudent("Ada");

        _vm.StartAssessmentSession(Student(ada), TestSet("Empty"));

        Assert.Empty(StartedSessions);
        Assert.DoesNotContain(Fake.Of(_sports).Calls, c => c.Name == nameof(ISportActivityModel.SetAssessmentActivities));
        Assert.Contains(Fake.Of(_dialogs).Calls, c => c.Name == nameof(IMessageDialogService.ShowInfoDialog));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PreStart_StartsAnAnalysisSessionForTheDebugStudent_OnlyWhenTheStudentExists(bool exists)
    {
        int ada = AddStudent("Ada");
        // When exists is false, the debug id points 1000 past Ada's, where the test expects no
        // student.
        _debug.PreStartStudentId = exists ? ada : ada + 1000;

        _vm.PreStartSwingSession();

        Assert.Equal(exists ? [SessionModeEnum.Analysis] : [], StartedSessions);
        Assert.Equal(exists ? ada : null, _activeStudent.ActiveStudent?.Id);
    }
}
