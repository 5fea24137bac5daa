/*
 * Declares the debug profiling view model's single bindable command, CollectGCCommand.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer
{
    public interface IDebugProfilingVM
    {
        ICommand CollectGCCommand { get; }
    }
}
