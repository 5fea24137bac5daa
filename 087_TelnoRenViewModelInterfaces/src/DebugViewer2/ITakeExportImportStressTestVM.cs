/*
 * Exposes only a Start command for the export and import stress test.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer2;

public interface ITakeExportImportStressTestVM
{
    ICommand Start { get; }
}
