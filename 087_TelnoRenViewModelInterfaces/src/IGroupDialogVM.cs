/*
 * Contract for a group editing dialog with two student lists, the group members and all students,
 * each exposed as a sorted view plus an observable selection. Add and remove commands move
 * selected students between the lists, and drag-and-drop works through IDragSource and
 * IDropTarget. SearchText, GroupName and Header are settable strings, and Save and Cancel close
 * the dialog.
 */
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Interfaces.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IGroupDialogVM : IDialogVM, IDragSource, IDropTarget
    {
        ICommand SaveCommand { get; }
        ICommand CancelCommand { get; }

        /// <summary>
        /// The sorted ICollectionView is the display order, while the observable collection below
        /// holds the current selection, so the add and remove commands act on the selection.
        /// </summary>
        ICollectionView SortedStudentsInGroup { get; }
        ObservableCollection<Student> SelectedStudentsInGroup { get; }

        ICollectionView SortedStudents { get; }
        ObservableCollection<Student> SelectedStudents { get; }

        ICommand AddStudentToGroupCommand { get; }
        ICommand RemoveStudentFromGroupCommand { get; }

        string SearchText { get; set; }
        string GroupName { get; set; }
        string Header { get; set; }
    }
}
