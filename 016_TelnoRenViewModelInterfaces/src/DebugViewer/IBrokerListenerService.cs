/*
 * Starts and stops a pipe listener asynchronously. StateChanged is a plain EventHandler with no
 * extra data, so handlers read IsRunning and PipeName again.
 */
using System;
using System.Threading.Tasks;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IBrokerListenerService
{
    bool IsRunning { get; }
    string PipeName { get; }
    Task<string> StartAsync();
    Task StopAsync();
    event EventHandler StateChanged;
}
