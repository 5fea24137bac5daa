using System.Windows.Input;


using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

/// <summary>
/// Command and progress stay unset, so progress reads 0.
/// </summary>
public sealed class DataDumpViewDesignVM : IDataDumpViewVM
{
    public ICommand CreateReportForStackCommand { get; private set; }

    public double CreateReportProgressValue { get; private set; }
}
