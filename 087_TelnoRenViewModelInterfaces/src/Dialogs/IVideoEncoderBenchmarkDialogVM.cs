using System.Collections.ObjectModel;
using System.Windows.Input;
using OxyPlot;

namespace TelnoRen.ViewModel.Interfaces.Dialogs;

/// <summary>
/// ViewModel interface for the video encoder benchmark dialog.
/// </summary>
public interface IVideoEncoderBenchmarkDialogVM
{
    // State
    bool IsBenchmarkRunning { get; }
    /// <summary>
    /// State and results follow the same pattern as the MoCap benchmark dialog, without a strategy
    /// filter or a GPU name.
    /// </summary>
    double Progress { get; }
    string StatusMessage { get; }

    // Commands
    ICommand StartBenchmarkCommand { get; }
    ICommand CancelBenchmarkCommand { get; }
    ICommand CloseCommand { get; }

    // Chart and Results
    PlotModel PlotModel { get; }
    ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> Results { get; }
    ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> Errors { get; }

    // Computed properties
    bool HasResults { get; }
    string RecommendationSummary { get; }
}
