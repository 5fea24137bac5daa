/*
 * Reports a constant count of 45 captured takes, and its Start command runs an empty action.
 */
using TelnoRen.ViewModel.Interfaces.DebugViewer2;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.DebugViewer2;

public sealed class TakeCaptureStressTestDesignVM : ITakeCaptureStressTestVM
{
    public ICommand Start { get; } = ReactiveCommand.Create(() => { });

    public int TakesCaptured { get; } = 45;
}
