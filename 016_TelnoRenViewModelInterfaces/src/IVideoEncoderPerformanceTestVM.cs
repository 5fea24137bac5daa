/*
 * Runs an encoder benchmark: running state and progress, start and cancel commands, a read-only
 * list of benchmark results collected as TestErrors, and an OxyPlot model for the chart.
 */
using OxyPlot;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IVideoEncoderPerformanceTestVM
    {
        bool IsPerformanceTestRunning { get; }
        double PerformanceTestProgress { get; }
        ICommand StartPerformanceTest { get; }
        ICommand CancelPerformanceTest { get; }
        ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> TestErrors { get; }
        PlotModel PlotModel { get; }
    }
}
