/*
 * The group create-or-edit form: a settable name, read-only search text, sorted available and
 * selected student lists, and SaveCommand with a PostSaveGroupRequested event.
 */
namespace TelnoRen.ViewModel.Interfaces.Users;

using ReactiveUI;
using System.Collections.ObjectModel;
using System.Windows.Input;

public interface ICreateOrEditGroupVM                  
{
    string Name { get; set; }

    string SearchStudentText { get; }

    ReadOnlyObservableCollection<IStudentOrGroupVM> SortedAvailableStudents { get; }

    ReadOnlyObservableCollection<IStudentOrGroupVM> SortedSelectedStudents { get; }

    ICommand SaveCommand { get; }

    event Action PostSaveGroupRequested;
}
