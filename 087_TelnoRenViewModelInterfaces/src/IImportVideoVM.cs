/*
 * Declares a dialog for picking a student or group from a sorted, searchable StudentsAndGroups
 * collection. It has save, cancel and new-student commands, a CanSave flag and a Cancelled flag.
 * Two events report a change of selection and a request for the new-student view, and a nested
 * view model creates or edits a student.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces.Users;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IImportVideoVM : IDialogVM, IDisposable
    {
        StudentOrGroupSortSettings SelectedSorting { get; set; }

        ReadOnlyObservableCollection<IStudentOrGroupVM> StudentsAndGroups { get; }

        bool CanSave { get; }

        ICommand SaveCommand { get; }

        ICommand CancelCommand { get; }

        bool Cancelled { get; }
        ICommand ShowNewStudentDialogCommand { get; }
        string SearchText { get; set; }

        IStudentOrGroupVM SelectedStudent { get; set; }

        List<StudentOrGroupSortSettings> SortOptions { get; } 
        ICommand MenuKeyDownCommand { get; }
        /// <summary>
        /// The selection event passes an IStudentOrGroupVM, while the new-student event carries no
        /// data.
        /// </summary>
        event Action<IStudentOrGroupVM> SelectedStudentChanged;
        event Action NewStudentViewRequested;
        ICreateOrEditStudentVM CreateOrEditStudent { get; }
        /// <summary>
        /// Maps a list entry to a domain Student entity; it takes the entry as a parameter rather
        /// than reading SelectedStudent.
        /// </summary>
        Student GetStudentFromVM(IStudentOrGroupVM selectedStudent);
        bool SupportCreateStudent { get; }
    }
}
