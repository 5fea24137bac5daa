using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Messages.Users;

namespace TelnoRen.ViewModel.Interfaces.Users;

/// <summary>
/// Student and group picker with search, sorting, sport filter, user limits and navigation events.
/// </summary>
public interface ISelectStudentOrGroupVM : IDisposable
{
    /// <summary>
    /// SelectedGroup and SelectedStudent are nullable, while SelectedItem is not marked nullable.
    /// </summary>
    IStudentOrGroupVM SelectedItem { get; set; }

    /// <summary>
    /// The group that is selected (if any).
    /// </summary>
    IStudentOrGroupVM? SelectedGroup { get; set; }

    /// <summary>
    /// The student that is selected (if any).
    /// </summary>
    IStudentOrGroupVM? SelectedStudent { get; set; }

    /// <summary>
    /// The sorted list is exposed both as a bindable collection and as a snapshot stream.
    /// </summary>
    ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups { get; }

    IObservable<IReadOnlyCollection<IStudentOrGroupVM>> SortedStudentsAndGroupsSnapshots { get; }

    /// <summary>
    /// Gets the view model of the student with the given id.
    /// </summary>
    /// <param name="studentId">The id of the student.</param>
    IStudentOrGroupVM? GetStudentVm(int studentId);

    /// <summary>
    /// Gets the view model of the group with the given id.
    /// </summary>
    /// <param name="groupId">The id of the group.</param>
    IStudentOrGroupVM? GetGroupVm(int groupId);

    ReadOnlyObservableCollection<IStudentOrGroupVM> SortedDownloadableContents { get; }
    ICommand DeleteStudentGroupCommand { get; }

    string SearchText { get; set; }

    List<ISportDescriptionVM> Sports { get; }
    ISportDescriptionVM SelectedSport { get; set; }
    TelnoRen.ViewModel.Interfaces.Assessment.ISelectActivityVM SelectActivity { get; }

    // Visibility and IsEnable configuration for the view
    bool ShowHandicapInformation { get; }
    bool ShowHandednessInformation { get; }
    bool ShowSkiJumpInformation { get; }
    bool ShowSportSelector { get; }
    bool SportSelectorIsEnabled { get; }
    bool ShowNextViewToolbar { get; set; }
    bool ShowImportToolbar { get; set; }

    event Action<IStudentOrGroupVM> SelectedItemChanged;

    StudentOrGroupSortSettings SelectedSorting { get; set; }
    List<StudentOrGroupSortSettings> SortOptions { get; }

    bool ShowSkiJumpBranding { get; }
    bool ShowGenericBranding { get; }

    event Action NextViewRequested;
    event Action SaveRequested;
    event Action SaveAndOpenRequested;

    event Action ChooseNewStudentOrGroupViewRequested;
    ICommand ChooseNewStudentOrGroupViewCommand { get; }

    event Action<CreateOrEditStudentMessage> EditStudentViewRequested;
    event Action<CreateOrEditGroupMessage> EditGroupViewRequested;

    ICommand EditStudentOrGroupViewCommand { get; }

    bool SupportCreateGroup { get; }

    string CurrentUsers { get; }

    /// <summary>
    /// MaxUsers, HasMaxUsersReached and CurrentUsers are separate from HasMaxUsersDefined, so
    /// whether a limit exists is reported on its own.
    /// </summary>
    bool HasMaxUsersDefined { get; }

    bool HasMaxUsersReached { get; }

    int MaxUsers { get; }

    int CurrentNumberOfUsers { get; }

    bool IsStudentOrGroupSelected { get; }

    ICommand NextViewCommand { get; }
    ICommand SaveCommand { get; }
    ICommand SaveAndOpenCommand { get; }
}
