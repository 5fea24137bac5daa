/*
 * Exposes a single command, CreateReportForStackCommand, for the view to bind.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IDataDumpViewVM
{
    ICommand CreateReportForStackCommand { get; }
}
