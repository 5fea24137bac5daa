/*
 * Extends a take view model for stack use with remove and delete commands, a UseDxRendering flag,
 * and an export request carrying a list of integers.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

public interface IStackTakeVM : ITakeVM, IDisposable
{
    event Action<IReadOnlyList<int>> RequestExportTakes;

    ICommand RemoveTakeCommand { get; }
    
    ICommand DeleteTakeCommand { get; }
    
    bool UseDxRendering { get; }
}
