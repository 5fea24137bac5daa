/*
 * Declares the contract for a panel that switches the student or group shown in a view port. It
 * holds a current item and a selected item, search text and a sort setting, a read-only sorted
 * list of available students, several visibility flags, a save-enabled flag, and commands to
 * change, cancel, show the list or save a new student.
 */
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces.Users;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IChangeStudentViewPortStatusPanelVM
    {
        IStudentOrGroupVM SelectedItem { get; set; }

        IStudentOrGroupVM CurrentStudentOrGroup { get; set; }

        string SearchText { get; set; }

        StudentOrGroupSortSettings SelectedSorting { get; set; }

        ReadOnlyObservableCollection<IStudentOrGroupVM> SortedAvailableStudents { get; }

        bool ShowChangeUserSelector { get; set; }

        bool ShowChangeStudent { get; set; }

        bool StudentChecked { get; set; }

        ICommand ChangeStudentCommand { get; }

        ICommand CancelChangeStudentCommand { get; }

        ICommand ShowAvailableStudentsListCommand { get; }

        bool ShowAvailableStudentsList { get; set; }

        ICommand SaveNewStudentCommand { get; }

        bool IsSaveButtonEnabled { get; set; }
    }
}
