using System.Windows.Input;

using MelraLin.MotionCatalyst.DomainModel.Video.Data;

using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.DebugViewer.DataDump;

namespace TelnoRen.ViewModel.Design.DebugViewer;

/// <summary>
/// Command and progress stay unset, so progress reads 0.
/// </summary>
public sealed class DataDumpViewDesignVM : IDataDumpViewVM
{
    public ICommand CreateReportForStackCommand { get; private set; }

    public double CreateReportProgressValue { get; private set; }
}
