/*
 * Implements IChangeStudentViewPortStatusPanelVM with fixed sample data. The constructor fills the
 * available-students list with one sample student and selects it. It sets a first-name ascending
 * sort and an empty search string. Every panel flag is turned off except the save button, and the
 * four get-only commands are explicitly null. CurrentStudentOrGroup is not assigned in the
 * constructor.
 */
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Design.Users;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using System.Collections.ObjectModel;
using System.Linq;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.ViewModel.Design
{
    public sealed class ChangeStudentViewPortStatusPanelDesignVM : ReactiveObject, IChangeStudentViewPortStatusPanelVM
    {
        public ChangeStudentViewPortStatusPanelDesignVM()
        {
            SortedAvailableStudents = new ReadOnlyObservableCollection<IStudentOrGroupVM>(new ObservableCollection<IStudentOrGroupVM>()
            {
                new StudentOrGroupDesignVM("Test Student", "left", "12", "test.student@mail.example", "Test")
            });
            // First() needs the list above to be non-empty.
            SelectedItem = SortedAvailableStudents.First();

            // The sort setting is built directly; this class keeps no list of sort options to
            // choose from.
            SelectedSorting = new StudentOrGroupSortSettings(StudentOrGroupSortOption.FirstName, true, "FirstName Ascending");
            SearchText = "";

            ShowChangeUserSelector = false;
            ShowChangeStudent = false;
            // These commands are get-only, so null is what bindings receive for the lifetime of
            // the object.
            ChangeStudentCommand = null;
            CancelChangeStudentCommand = null;
            ShowAvailableStudentsListCommand = null;
            SaveNewStudentCommand = null;
            StudentChecked = false;
            ShowAvailableStudentsList = false;
            // The only flag set to true, so the save button shows as enabled while every panel
            // stays hidden.
            IsSaveButtonEnabled = true;
        }

        public IStudentOrGroupVM SelectedItem { get; set; }
        public IStudentOrGroupVM CurrentStudentOrGroup { get; set; }
        public string SearchText { get; set; }
        public StudentOrGroupSortSettings SelectedSorting { get; set; }
        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedAvailableStudents { get; }
        public bool ShowChangeUserSelector { get; set; }
        public ICommand ChangeStudentCommand { get; }
        public ICommand CancelChangeStudentCommand { get; }
        public ICommand ShowAvailableStudentsListCommand { get; }
        public ICommand SaveNewStudentCommand { get; }
        public bool ShowChangeStudent { get; set; }
        public bool StudentChecked { get; set; }
        public bool ShowAvailableStudentsList { get; set; }
        public bool IsSaveButtonEnabled { get; set; }
    }
}
