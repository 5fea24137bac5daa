/*
 * Exposes only a Start command, created once, whose action does nothing.
 */
using TelnoRen.ViewModel.Interfaces.DebugViewer2;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.DebugViewer2;

public sealed class TakeExportImportStressTestDesignVM : ITakeExportImportStressTestVM
{
    public ICommand Start { get; } = ReactiveCommand.Create(() => { });
}
