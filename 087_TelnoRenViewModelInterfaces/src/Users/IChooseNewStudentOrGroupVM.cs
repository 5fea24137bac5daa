/*
 * Chooses between a new student and a new group; each ICommand pairs with a parameterless event,
 * and SupportCreateGroup reports group support.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Users;

public interface IChooseNewStudentOrGroupVM : IDisposable
{
    event Action NewStudentViewRequested;
    ICommand NewStudentViewCommand { get; }

    event Action NewGroupViewRequested;
    ICommand NewGroupViewCommand { get; }

    bool SupportCreateGroup { get; }
}
