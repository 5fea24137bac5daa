/*
 * Seeds three students and two groups for the first instructor. It then wires the real
 * StudentsAndGroupsModel, SelectStudentOrGroupVM and SelectStudentOrGroupDialogVM over that
 * database, with Fakes for licence flags and other services. The constructor waits up to ten
 * seconds for all five names to be listed, because the model loads them off the UI thread. Tests
 * set the search text, selection or toolbar state, then read SortedStudentsAndGroups,
 * ActiveStudentService and the calls recorded on the message dialog Fake. The last test uses the
 * same students to copy a recording's file between session folders.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Dialogs.Users;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Users;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// Users and groups of the program's SQLite database are listed by SelectStudentOrGroupVM over the real
/// StudentsAndGroupsModel, narrowed by the search text, and the chosen one becomes active through ActiveStudentService when
/// SelectStudentOrGroupDialogVM starts the session. Licence flags, sport, work/stack models and dialogs are recording doubles.
/// </summary>
public sealed class SelectStudentOrGroupVMTests : IDisposable
{
    /// <summary>
    /// Sorted names of the three students and two groups added in the constructor; Listed sorts the
    /// same way, so the arrays compare in order.
    /// </summary>
    private static readonly string[] Everyone = ["Ada Lovelace", "Alan Turing", "Empty", "Grace Hopper", "Morning"];
    private readonly TestDatabase _db;
    private readonly ActiveStudentService _activeStudent;
    private readonly StudentsAndGroupsModel _model;
    private readonly SelectStudentOrGroupVM _list;
    private readonly SelectStudentOrGroupDialogVM _dialog;
    private readonly IMessageDialogService _messages = Fake.Of<IMessageDialogService>();
    /// <summary>
    /// Set by the dialog's CloseDialog event; it stays false when starting is refused.
    /// </summary>
    private bool _closed;

    public SelectStudentOrGroupVMTests()
    {
        VmTestEnvironment.Init();
        _db = new TestDatabase();
        var instructorId = _db.UnitOfWork.DoReadOnly(ctx => ctx.Instructors.First().Id);
        // Every seeded row belongs to the instructor that is made active below.
        _db.UnitOfWork.Do(ctx =>
        {
            var instructor = ctx.Instructors.Find(instructorId);
            Student NewStudent(string first, string last) => ctx.Students.Add(new Student { FirstName = first, LastName = last, Instructor = instructor }).Entity;
            var (ada, alan) = (NewStudent("Ada", "Lovelace"), NewStudent("Alan", "Turing"));
            NewStudent("Grace", "Hopper");
            // Morning holds Ada and Alan, while Empty has no members, which is the case the group
            // test refuses.
            ctx.StudentGroups.Add(new StudentGroup { Name = "Morning", Instructor = instructor, Students = { ada, alan } });
            ctx.StudentGroups.Add(new StudentGroup { Name = "Empty", Instructor = instructor });
        });
        _activeStudent = new ActiveStudentService(_db.UnitOfWork) { ActiveInstructorId = instructorId };

        // The Fake returns these flag values: group creation allowed, MaxUsers at int.MaxValue and
        // CreateUserWithLicenseData off.
        var users = Fake.Of<IUsersFlagsModel>(("GroupsCreation", new ObservableProperty<bool>(true)), ("MaxUsers", new ObservableProperty<int>(int.MaxValue)),
                                              ("CreateUserWithLicenseData", new ObservableProperty<bool>(false)));
        // Features nests the users Fake together with a licence-flags Fake whose SkipUserSelection
        // is false.
        var features = Fake.Of<IFeatureFlagsModel>(("Users", users),
                                                   ("Licenses", Fake.Of<ILicenseFlagsModel>(("SkipUserSelection", new ObservableProperty<bool>(false)))));
        var product = Fake.Of<ILicensedProductModel>(("Features", features));
        // The Lazy creates its Fake on first use and then returns that same one to both the model
        // and the list.
        var workModel = new Lazy<IWorkModel>(() => Fake.Of<IWorkModel>());
        var settings = new GeneralSettings();
        _model = new StudentsAndGroupsModel(_activeStudent, product, _db.UnitOfWork, settings, workModel, Fake.Of<IStackModel>(), null, null, _messages);
        // UiDispatcher is ImmediateScheduler, so work the list schedules on it runs inline.
        _list = new SelectStudentOrGroupVM(workModel, _db.UnitOfWork, product,
                                           Fake.Of<ISportActivityModel>(("Sport", new ObservableProperty<SportEnum>(SportEnum.Golf))),
                                           Fake.Of<IPleaseWaitModel>(), _model, settings, null, users,
                                           Fake.Of<ISchedulers>(("UiDispatcher", ImmediateScheduler.Instance)), Fake.Of<IToastVM>());
        // The dialog shares _activeStudent and _messages with the model, and the tests read both
        // back.
        _dialog = new SelectStudentOrGroupDialogVM(_list, null, null, null, _activeStudent, _db.UnitOfWork, _messages);
        _dialog.CloseDialog += () => _closed = true;
        // The model loads the instructor's users off the UI thread.
        Assert.True(SpinWait.SpinUntil(() => Listed().Length == Everyone.Length, TimeSpan.FromSeconds(10)), string.Join(", ", Listed()));
    }

    public void Dispose()
    {
        // The dialog and the model are disposed before the database they read from.
        _dialog.Dispose();
        _model.Dispose();
        _db.Dispose();
    }

    /// <summary>
    /// Names are ordered here so the comparison does not depend on the list's own sort.
    /// </summary>
    private string[] Listed() => _list.SortedStudentsAndGroups.Select(i => i.Name).Order().ToArray();

    /// <summary>Every search word must be part of some word of the name; a single match left is selected at once.</summary>
    [Theory]
    [InlineData("", new[] { "Ada Lovelace", "Alan Turing", "Empty", "Grace Hopper", "Morning" })]
    [InlineData("LOVE", new[] { "Ada Lovelace" })]
    [InlineData("a t", new[] { "Alan Turing" })]
    [InlineData("r", new[] { "Alan Turing", "Grace Hopper", "Morning" })]
    [InlineData("ada x", new string[0])]
    public void SearchText_NarrowsTheListByPartsOfNames(string search, string[] expected)
    {
        // Each search word must be part of some word of the name, ignoring case. For example, with
        // "a t", Alan Turing matches ("a" in Alan, "t" in Turing), but Grace Hopper has no "t" and
        // Ada Lovelace has no "t", so only one name is left.
        _list.SearchText = search;

        Assert.Equal(expected, Listed());
        // A single remaining match is expected to be selected; with none or several, SelectedItem
        // stays null.
        Assert.Equal(expected.Length == 1 ? expected[0] : null, _list.SelectedItem?.Name);
    }

    /// <summary>Nothing is listed while the import toolbar is shown; hiding it lists everyone again.</summary>
    [Fact]
    public void ImportToolbar_EmptiesTheListUntilHidden()
    {
        // While the import toolbar is shown, the list is expected to be empty.
        _list.ShowImportToolbar = true;
        Assert.Empty(Listed());

        // Hiding the toolbar must bring back all five names.
        _list.ShowImportToolbar = false;
        Assert.Equal(Everyone, Listed());
    }

    [Fact]
    public void ChosenUser_BecomesTheActiveStudentOfANewSoloSession()
    {
        var started = false;
        _dialog.NewAssessmentRequested += () => started = true;
        // "lovelace" leaves only Ada Lovelace, which is selected at once, so no explicit selection
        // is needed before starting.
        _list.SearchText = "lovelace";

        _dialog.StartNewAssessmentCommand.Execute(null);

        // Starting makes Ada active with a Solo session type, raises NewAssessmentRequested and
        // closes the dialog.
        Assert.Equal("Ada Lovelace", _activeStudent.ActiveStudent?.FullName);
        Assert.Equal(SessionTypeEnum.Solo, _activeStudent.CurrentSessionType);
        Assert.True(started);
        Assert.True(_closed);
    }

    /// <summary>A group with members becomes the active group; an empty one is refused with a notice and the dialog stays open.</summary>
    [Theory]
    [InlineData("Morning", true)]
    [InlineData("Empty", false)]
    public void ChosenGroup_BecomesActiveOnlyWithMembers(string group, bool accepted)
    {
        // The group is chosen through SelectedGroup from the listed items, matched by name.
        _list.SelectedGroup = _list.SortedStudentsAndGroups.Single(i => i.Name == group);

        _dialog.StartNewAssessmentCommand.Execute(null);

        Assert.Equal(accepted ? group : null, _activeStudent.ActiveStudentGroup?.Name);
        Assert.Equal(accepted, _closed);
        // Morning starts with no info dialog; Empty gives exactly one ShowInfoDialog, and
        // CloseDialog is not raised.
        Assert.Equal(accepted ? 0 : 1, Fake.Of(_messages).Calls.Count(c => c.Name == "ShowInfoDialog"));
    }

    /// <summary>
    /// Moving a recording to a user whose session folder already holds a file of the same name keeps the recording's own file.
    /// </summary>
    [Fact]
    public void MovedRecording_KeepsItsFileWhenTheNewUsersSessionHoldsOneOfTheSameName()
    {
        // FileStorageService over the test database's paths creates each student's session folder.
        var files = new FileStorageService(_db.Paths);
        // A fixed UTC date makes both students' session folders resolve for the same session date.
        var date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        var (ada, grace) = _db.UnitOfWork.DoReadOnly(ctx => (ctx.Students.Single(s => s.FirstName == "Ada"),
                                                             ctx.Students.Single(s => s.FirstName == "Grace")));
        // Both students' folders get a file with the same name, which sets up the name clash.
        string SessionFile(Student s) => Path.Combine(files.GetAndCreateStudentSessionFolder(s.FullName, s.BirthYear, date).FullName, "take_forceplate_1.pbuf");
        var (own, other) = (SessionFile(ada), SessionFile(grace));
        // Different contents, three bytes against one, show afterwards which file ended up where.
        File.WriteAllBytes(own, [1, 2, 3]);
        File.WriteAllBytes(other, [9]);
        // The take exists only in memory: it belongs to a session of Ada and points its
        // force-plate data at Ada's file.
        var take = new Take { Session = new SessionStudent { Date = date, Student = ada } };
        take.Data.ForcePlates.Add(new ForceData { FilePathAbsolute = own });

        // Copies the take's files toward Grace's id, with a delete helper created without retry.
        _db.UnitOfWork.Do(ctx => ctx.CopyStudentFilesForTake(files, FileDeleteHelper.CreateWithoutRetry(), take, grace.Id));

        // Both files keep their contents, so Ada's file is neither moved away nor overwritten, and
        // Grace's existing file is not replaced.
        Assert.Equal([1, 2, 3], File.ReadAllBytes(own));
        Assert.Equal([9], File.ReadAllBytes(other));
    }
}
