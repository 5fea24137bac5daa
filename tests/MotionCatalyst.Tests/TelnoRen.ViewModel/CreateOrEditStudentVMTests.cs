/*
 * Drives CreateOrEditStudentVM the way a user would. StartMode with an empty message opens it for
 * a new user, and StartMode with an id opens an existing one; the name properties are then set and
 * SaveCommand runs. Results are read back through the same unit of work the view model writes to.
 * _postSaves counts PostSaveStudentRequested raises, so a test can tell a completed save from a
 * refused or failed one. Dialog outcomes are checked through the calls recorded on _dialogs, which
 * the last test's own view model shares.
 */
using System.Reactive.Linq;
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Users;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// A user is created and edited through CreateOrEditStudentVM over the program's SQLite database (EF unit of work,
/// ActiveStudentService for the instructor); the sport model, toasts and message dialogs are recording doubles.
/// </summary>
public sealed class CreateOrEditStudentVMTests : IDisposable
{
    private readonly TestDatabase _db;
    /// <summary>
    /// _dialogs is a Fake, so each method call on it is added to its Calls list while getters,
    /// setters and event accessors are not, which lets a test assert exactly one dialog call.
    /// </summary>
    private readonly IMessageDialogService _dialogs = Fake.Of<IMessageDialogService>();
    private readonly CreateOrEditStudentVM _vm;
    /// <summary>
    /// Counts raises across the view models of one test, so it reaches 2 after a create followed by
    /// an edit.
    /// </summary>
    private int _postSaves;

    /// <summary>
    /// The Fake returns these values for the property getters: an empty SourceList for
    /// LicensedSports and a one-shot true for SupportsSportActivitySelector.
    /// </summary>
    private static ISportActivityModel NewSportModel() =>
        Fake.Of<ISportActivityModel>(("LicensedSports", new SourceList<SportEnum>()),
                                     ("SupportsSportActivitySelector", Observable.Return(true)));

    public CreateOrEditStudentVMTests()
    {
        VmTestEnvironment.Init();
        _db = new TestDatabase();
        // The active instructor is the first instructor the database returns, read through
        // DoReadOnly.
        var activeStudent = new ActiveStudentService(_db.UnitOfWork)
        {
            ActiveInstructorId = _db.UnitOfWork.DoReadOnly(ctx => ctx.Instructors.First().Id)
        };
        _vm = new CreateOrEditStudentVM(new GeneralSettings(), _db.UnitOfWork, activeStudent, NewSportModel(), Fake.Of<IToastVM>(), _dialogs);
        _vm.PostSaveStudentRequested += () => _postSaves++;
    }

    public void Dispose()
    {
        _vm.Dispose();
        _db.Dispose();
    }

    private void CreateStudent(string firstName, string lastName)
    {
        // Each call opens a fresh create session before the names are set, so the helper can be
        // called twice in a row.
        _vm.StartMode(new CreateOrEditStudentMessage());
        _vm.FirstName = firstName;
        _vm.LastName = lastName;
        _vm.SaveCommand.Execute(null);
    }

    [Fact]
    public void NewUser_IsSavedWithItsSports_ThenEditedInPlace()
    {
        _vm.StartMode(new CreateOrEditStudentMessage());
        // The spaces around the first name are expected to be dropped on save, since the lookup
        // below finds the student by the bare "Ada".
        _vm.FirstName = " Ada ";
        _vm.LastName = "Lovelace";
        // Golf must be in Sports for First to find it; this single toggle puts it in the selection
        // that is saved.
        _vm.AddOrRemoveSelectedSport(_vm.Sports.First(s => s.Sport == SportEnum.Golf));
        _vm.SaveCommand.Execute(null);

        var saved = _db.UnitOfWork.DoReadOnly(ctx => ctx.TryGetStudentByName("Ada", "Lovelace"));
        Assert.NotNull(saved);
        Assert.Equal([SportEnum.Golf], _db.UnitOfWork.DoReadOnly(ctx => ctx.GetStudent(saved!.Id).Sports.Select(s => s.Sport).ToList()));
        Assert.Equal(1, _postSaves);

        // Passing the saved id opens edit mode and loads the stored name, which is checked as the
        // trimmed "Ada".
        _vm.StartMode(new CreateOrEditStudentMessage(saved!.Id));
        Assert.Equal("Ada", _vm.FirstName);
        _vm.LastName = "King";
        _vm.SaveCommand.Execute(null);

        var edited = _db.UnitOfWork.DoReadOnly(ctx => ctx.TryGetStudentByName("Ada", "King"));
        // The same id under the new name, together with the old name no longer being found, shows
        // the row was updated and not duplicated.
        Assert.Equal(saved.Id, edited?.Id);
        Assert.Null(_db.UnitOfWork.DoReadOnly(ctx => ctx.TryGetStudentByName("Ada", "Lovelace")));
        Assert.Equal(2, _postSaves);
    }

    [Fact]
    public void SecondUserWithTheSameName_IsRefusedWithAMessage()
    {
        CreateStudent("Ada", "Lovelace");

        // This name differs from the first only by a trailing space, so after trimming it is a
        // duplicate: still one Ada, no second raise, and one ShowInfoDialog.
        CreateStudent("Ada", "Lovelace ");

        Assert.Equal(1, _db.UnitOfWork.DoReadOnly(ctx => ctx.Students.Count(s => s.FirstName == "Ada")));
        Assert.Equal(1, _postSaves);
        Assert.Equal("ShowInfoDialog", Assert.Single(Fake.Of(_dialogs).Calls).Name);
    }

    [Fact]
    public void UserWithABlankLastName_IsNotSaved()
    {
        // A last name made only of a space counts as blank, so nothing is written and no post-save
        // raise happens.
        CreateStudent("Ada", " ");

        Assert.Equal(0, _db.UnitOfWork.DoReadOnly(ctx => ctx.Students.Count(s => s.FirstName == "Ada")));
        Assert.Equal(0, _postSaves);
    }

    [Fact]
    public void FailedDatabaseWrite_KeepsTheDialogOpenWithAnError()
    {
        // Do returns no delegate type, so the Fake invokes this Func, and every write through this
        // unit of work throws InvalidOperationException.
        var failingDb = Fake.Of<IUnitOfWork>(("Do", (Func<object?[], object?>)(_ => throw new InvalidOperationException("database is locked"))));
        // A separate view model over the failing unit of work; it shares _dialogs and _postSaves
        // with the unused _vm.
        using var vm = new CreateOrEditStudentVM(new GeneralSettings(), failingDb, Fake.Of<IActiveStudentService>(), NewSportModel(), Fake.Of<IToastVM>(), _dialogs);
        vm.PostSaveStudentRequested += () => _postSaves++;

        vm.StartMode(new CreateOrEditStudentMessage());
        vm.FirstName = "Ada";
        vm.LastName = "Lovelace";
        vm.SaveCommand.Execute(null);

        Assert.Equal(0, _postSaves);
        // The failure shows as exactly one ShowErrorDialog and no post-save raise.
        Assert.Equal("ShowErrorDialog", Assert.Single(Fake.Of(_dialogs).Calls).Name);
    }
}
