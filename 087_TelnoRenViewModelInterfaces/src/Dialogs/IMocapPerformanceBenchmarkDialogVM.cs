using System.Collections.ObjectModel;
using System.Windows.Input;
using OxyPlot;

namespace TelnoRen.ViewModel.Interfaces.Dialogs;

/// <summary>
/// Filter options for strategy types in the MoCap benchmark dialog.
/// </summary>
public enum BenchmarkStrategyFilter
{
    /// <summary>
    /// Both shows every strategy; the other two values limit the results to one copy strategy.
    /// </summary>
    Both,
    ZeroCopyOnly,
    CpuCopyOnly,
    // 071 Dialogs/MocapPerformanceBenchmarkDialogVM's names (aliases): GPU = the zero-copy strategy,
    // CPU = the CPU-copy strategy.
    All = Both,
    GpuOnly = ZeroCopyOnly,
    CpuOnly = CpuCopyOnly
}

/// <summary>
/// ViewModel interface for the MoCap performance benchmark dialog.
/// </summary>
public interface IMocapPerformanceBenchmarkDialogVM
{
    // State
    bool IsBenchmarkRunning { get; }
    /// <summary>
    /// Progress is a double; its scale is set by the implementation.
    /// </summary>
    double Progress { get; }
    string StatusMessage { get; }
    string GpuName { get; }

    // Commands
    ICommand StartBenchmarkCommand { get; }
    ICommand CancelBenchmarkCommand { get; }
    ICommand CloseCommand { get; }

    // Chart and Results
    PlotModel PlotModel { get; }
    /// <summary>
    /// Failed runs are kept in Errors, apart from Results.
    /// </summary>
    ReadOnlyObservableCollection<MocapBenchmarkResult> Results { get; }
    ReadOnlyObservableCollection<MocapBenchmarkResult> Errors { get; }

    // Filtering
    BenchmarkStrategyFilter SelectedStrategyFilter { get; set; }

    // Computed properties
    bool HasResults { get; }
    /// <summary>
    /// HasCachedResults is separate from HasResults, so the two can differ.
    /// </summary>
    bool HasCachedResults { get; }
    string RecommendationSummary { get; }
}
