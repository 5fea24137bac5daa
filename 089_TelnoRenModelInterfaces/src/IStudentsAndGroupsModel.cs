/*
 * Declares the student and group model: string-keyed caches of students, groups and mixed entries.
 * Subjects announce additions, deletions and the active student. It also holds the sort options
 * with the current sorting, and can move a take to another student.
 */
using MotionCatalyst.Settings.Program;

using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using ReactiveUI;
using Splat;
using System.Collections.Generic;

using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface IStudentsAndGroupsModel : IReactiveObject, IEnableLogger
{
    IObservableCache<Student, string> Students { get; }
    IObservableCache<Student, string> SortedStudents { get; }
    IObservableCache<Student, string> RegularStudents { get; }
    IObservableCache<Student, string> DownloadableStudents { get; }
    IObservableCache<StudentGroup, string> Groups { get; }
    /// <summary>
    /// Values are typed object, so consumers must check each entry's runtime type.
    /// </summary>
    IObservableCache<object, string> StudentsAndGroups { get; }
    IObservableCache<object, string> RegularStudentsAndGroups { get; }
    /// <summary>
    /// Plain public Subjects: any holder can raise these notifications, and late subscribers get no
    /// past events.
    /// </summary>
    Subject<Student> StudentAddedSubject { get; }
    Subject<StudentGroup> StudentGroupAddedSubject { get; }
    Subject<Student> StudentDeletedSubject { get; }
    Subject<StudentGroup> StudentGroupDeletedSubject { get; }
    /// <summary>
    /// BehaviorSubject replays its latest value to new subscribers, and that value may be null.
    /// </summary>
    BehaviorSubject<Student?> ActiveStudentChangedSubject { get; }

    List<StudentOrGroupSortSettings> SortOptions { get; }
    StudentOrGroupSortSettings SelectedSorting { get; set; }

    Task ChangeStudentForTake(Take take, ViewPort viewPort, int studentId, bool closeTake = true);
}
