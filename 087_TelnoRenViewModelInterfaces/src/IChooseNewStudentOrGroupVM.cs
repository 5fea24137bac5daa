/*
 * Contract for a chooser that offers new-student and new-group commands and talks back to its view
 * only through events that carry the next dialog's view model.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IChooseNewStudentOrGroupVM
    {
        ICommand NewStudentCommand { get; }
        ICommand NewGroupCommand { get; }
        ICommand CreateNewStudentOrGroupCommand { get; }
        
        /// <summary>
        /// The view subscribes to these three events and opens the matching dialog for the view
        /// model it receives, so the view model never opens windows itself.
        /// </summary>
        event Action<IChooseNewStudentOrGroupVM> ShowChooseNewStudentOrGroupDialogEvent;
        event Action<IStudentDialogVM> ShowNewStudentDialogEvent;
        event Action<IGroupDialogVM> ShowNewStudentGroupDialogEvent;
    }
}
