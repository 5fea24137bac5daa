/*
 * Checks that picking a student in the view port's status panel before the shown take is known
 * keeps the pick but leaves Save disabled. The student cache is empty, playback take A is an
 * observable property holding null, and the system state emits Playback once.
 */
using System.Reactive.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces.Users;
using Xunit;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// The status panel of a view port (ChangeStudentViewPortStatusPanelVM) lets the user move the shown take to another student;
/// the model, playback and system state are recording doubles.
/// </summary>
public sealed class ChangeStudentViewPortStatusPanelVMTests
{
    [Fact]
    public void PickingAStudent_BeforeTheTakesOwnerIsKnown_KeepsSaveDisabled()
    {
        VmTestEnvironment.Init();
        var students = new SourceCache<Student, string>(s => s.Id.ToString());
        var model = Fake.Of<IStudentsAndGroupsModel>(("SortedStudents", students.AsObservableCache()));
        // The take for view port A is null, so the panel has no owner to compare the pick with.
        var playback = Fake.Of<IPlaybackModel>(("ActivePlaybackTakeA", new ObservableProperty<PlaybackModelTakeEntry?>(null)));
        var state = Fake.Of<ISystemStateModel>(("SystemStateObservable", Observable.Return(SystemStateEnum.Playback)));
        using var panel = new ChangeStudentViewPortStatusPanelVM(model, new GeneralSettings(), ViewPort.A, playback, state);
        // A faked student VM with ID 7.
        var picked = Fake.Of<IStudentOrGroupVM>(("IsStudent", true), ("StudentID", 7));

        panel.SelectedItem = picked;

        Assert.Same(picked, panel.SelectedItem);
        // The selection stands, but with no known take there is nothing that can be saved.
        Assert.False(panel.IsSaveButtonEnabled);
    }
}
