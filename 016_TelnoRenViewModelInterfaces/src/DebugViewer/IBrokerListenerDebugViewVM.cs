/*
 * Read-only listener state and status text for a debug panel, with commands to toggle the listener
 * and to copy its pipe name.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IBrokerListenerDebugViewVM : IDisposable
{
    bool IsRunning { get; }
    string PipeName { get; }
    string StatusText { get; }
    ICommand ToggleListenerCommand { get; }
    ICommand CopyPipeNameCommand { get; }
}
