/*
 * Implements IChangeStudentOrGroupVM with fixed sample data and no behaviour. The constructor
 * fills two read-only lists with one sample student each. It then picks the first entry as the
 * selection and takes the group name from that entry. It also builds a single first-name ascending
 * sort option and selects it. The constructor assigns no commands or event handlers, so those
 * members keep their defaults unless a caller sets them.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Design.Users;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Interfaces.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using MotionCatalyst.Settings.Program;
using MelraLin.MotionCatalyst.DomainModel;
using System.Collections.Generic;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design
{
    public sealed class ChangeStudentOrGroupDesignVM : ReactiveObject, IChangeStudentOrGroupVM
    {
        /// <summary>
        /// Property initializers run before the constructor body, so both create options start
        /// enabled.
        /// </summary>
        public bool SupportCreateGroup { get; set; } = true;
        public bool SupportCreateStudent { get; set; } = true;

        public ChangeStudentOrGroupDesignVM()
        {
            CanChangeStudentOrGroup = true;

            // The inner ObservableCollection is reachable only through this read-only wrapper, so
            // the list cannot be changed after construction.
            SortedStudentsAndGroups = new ReadOnlyObservableCollection<IStudentOrGroupVM>(new ObservableCollection<IStudentOrGroupVM>()
            {
                new StudentOrGroupDesignVM("Test Student", "left", "12", "test.student@mail.example", "Test")
            });
            // This list holds its own StudentOrGroupDesignVM instance, separate from the one in
            // SortedStudentsAndGroups, although both are built from the same values.
            SortedStudentsInSelectedGroup = new ReadOnlyObservableCollection<IStudentOrGroupVM>(new ObservableCollection<IStudentOrGroupVM>()
            {
                new StudentOrGroupDesignVM("Test Student", "left", "12", "test.student@mail.example", "Test")
            });

            // First() throws on an empty sequence, so the list above must be filled before this
            // line; index 0 matches that first item.
            SelectedItem = SortedStudentsAndGroups.First();
            SelectedIndex = 0;

            // Depends on SelectedItem having been assigned above; moving this line earlier would
            // dereference null.
            SelectedGroupName = SelectedItem.Name;
            // The target-typed new creates the List; SelectedSorting below takes its only entry.
            SortOptions = new()
            {
                new StudentOrGroupSortSettings(StudentOrGroupSortOption.FirstName, true, "FirstName Ascending"),
            };

            SelectedSorting = SortOptions.First();

            // Taken from SortedStudentsAndGroups, not from SortedStudentsInSelectedGroup.
            SelectedStudentInGroup = SortedStudentsAndGroups.First();
        }

        public bool StudentMenuChecked { get; set; }
        public bool IsDeleteEnabled { get; set; }
        public ICommand DeleteStudentGroupCommand { get; set; }
        public IStudentOrGroupVM SelectedStudentInGroup { get; set; }
        public string SelectedGroupName { get; set; }
        public bool IsStudentsAndGroupsPopupOpen { get; set; }
        public bool IsGroupSession { get; set; }
        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsInSelectedGroup { get; }
        public IStudentOrGroupVM SelectedItem { get; set; }
        public int SelectedIndex { get; set; }
        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups { get; }

        public string SearchText { get; set; }
        public ICommand MenuKeyDownCommand { get; set; }
        public bool IsStudentsInGroupPopupOpen { get; set; }

        public event Action? EndSession;
        public event Action<IEndSessionDialogVM, Action<EndSessionResultEnum>>? ShowEndSessionDialog;

        public ICommand ChooseNewStudentOrGroupViewCommand { get; set; }
        public event Action? ChooseNewStudentOrGroupViewRequested;
        public ICommand EditStudentOrGroupViewCommand { get; set; }
        public event Action<IStudentOrGroupVM>? EditStudentOrGroupViewRequested;
        public bool CanChangeStudentOrGroup { get; set; }
        public StudentOrGroupSortSettings SelectedSorting { get; set; }
        /// <summary>
        /// Get-only, but the List itself can still be changed by anyone who reads it.
        /// </summary>
        public List<StudentOrGroupSortSettings> SortOptions { get; }
    }
}
