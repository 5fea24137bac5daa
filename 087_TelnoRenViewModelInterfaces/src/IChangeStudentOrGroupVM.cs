/*
 * Declares the contract for choosing, searching, sorting and editing a student or group. Two
 * read-only sorted collections of IStudentOrGroupVM entries sit beside a settable selected item
 * and index, search text and sort setting. ICommand members carry the delete, key-press, choose
 * and edit actions. Two events hand control back to the owner: one to end a session, and one to
 * show an end-session dialog.
 */
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces.Users;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IChangeStudentOrGroupVM
    {
        bool StudentMenuChecked { get; set; }

        bool IsDeleteEnabled { get; }

        ICommand DeleteStudentGroupCommand { get; }

        IStudentOrGroupVM SelectedStudentInGroup { get; set; }

        string SelectedGroupName { get; set; }

        bool IsStudentsAndGroupsPopupOpen { get; set; }

        bool IsGroupSession { get; }

        ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsInSelectedGroup { get; }

        IStudentOrGroupVM SelectedItem { get; set; }

        int SelectedIndex { get; set; }

        event System.Action EndSession;

        /// <summary>
        /// The handler gets the dialog view model and a callback that accepts an
        /// EndSessionResultEnum, so the listener can pass a result back through that callback.
        /// </summary>
        event System.Action<IEndSessionDialogVM, System.Action<MelraLin.MotionCatalyst.DomainModel.EndSessionResultEnum>> ShowEndSessionDialog;

        ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups { get; }

        string SearchText { get; set; }

        ICommand MenuKeyDownCommand { get; }

        bool IsStudentsInGroupPopupOpen { get; set; }

        bool CanChangeStudentOrGroup { get; set; }

        StudentOrGroupSortSettings SelectedSorting { get; set; }

        /// <summary>
        /// SortOptions is a mutable List exposed through a getter only, so callers can still change
        /// its contents.
        /// </summary>
        System.Collections.Generic.List<StudentOrGroupSortSettings> SortOptions {  get; }

        ICommand ChooseNewStudentOrGroupViewCommand { get; }

        bool SupportCreateGroup { get; }
        bool SupportCreateStudent { get; }

        ICommand EditStudentOrGroupViewCommand { get; }
    }
}
