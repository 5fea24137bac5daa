/*
 * A Start command with a read-only count of captured takes.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer2;

public interface ITakeCaptureStressTestVM
{
    ICommand Start { get; }

    int TakesCaptured { get; }
}
