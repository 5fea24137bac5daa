/*
 * Starts and cancels a video encoder performance test. It exposes running state, numeric progress,
 * a TestErrors collection of benchmark results and an OxyPlot chart model.
 */
using System.Collections.ObjectModel;
using OxyPlot;

namespace TelnoRen.ViewModel.Interfaces;

public interface IVideoEncoderPerformanceTestVM
{
    bool IsPerformanceTestRunning { get; }
    double PerformanceTestProgress { get; }
    System.Windows.Input.ICommand StartPerformanceTest { get; }
    System.Windows.Input.ICommand CancelPerformanceTest { get; }
    ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> TestErrors { get; }
    PlotModel PlotModel { get; }
}
