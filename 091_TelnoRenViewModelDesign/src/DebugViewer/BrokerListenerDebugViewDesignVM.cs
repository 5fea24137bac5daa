/*
 * Implements the broker listener debug view with constant values: it always reports a running
 * listener with a fixed pipe name and status line, and Dispose has nothing to release.
 */
using System.Reactive.Subjects;
using System.Windows.Input;

using ReactiveUI;

using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed partial class BrokerListenerDebugViewDesignVM : IBrokerListenerDebugViewVM
{
    public bool IsRunning => true;

    public string PipeName => "mc-broker-7421-637946012345678901";

    public string StatusText => "Listening on pipe 'mc-broker-7421-…' — attach via mc_attach";

    public ICommand ToggleListenerCommand { get; } = ReactiveCommand.Create(() => { });

    public ICommand CopyPipeNameCommand { get; } = ReactiveCommand.Create(() => { });

    public void Dispose()
    {
    }
}
