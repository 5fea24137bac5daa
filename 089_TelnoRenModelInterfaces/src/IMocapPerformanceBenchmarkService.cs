using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Per-EP benchmark contract. Each instance of a class implementing this interface
    /// is EP-bound: it measures performance for one fixed Execution Provider and
    /// produces optimization settings appropriate for that EP.
    ///
    /// Obtain via <see cref="IMocapPerformanceBenchmarkServiceFactory"/> rather than
    /// instantiating directly, so workflow code does not need to know concrete types.
    ///
    /// Concrete implementations:
    /// - <c>MocapPerformanceBenchmarkService</c> — TensorRT in-process.
    /// - <c>MocapPerformanceBenchmarkServiceOnnx</c> — ONNX Runtime CPU in-process.
    /// - <c>MocapPerformanceBenchmarkOutOfProcessService</c> — wraps the TensorRT service
    ///   in an isolated helper process. Returned by the factory for TRT.
    /// - <c>MocapPerformanceBenchmarkServiceGpu</c> — test-only subclass of the TensorRT
    ///   service that forces a GPU-memory-usage query before the EP is resolved.
    /// </summary>
    public interface IMocapPerformanceBenchmarkService : IDisposable
    {
        /// <summary>
        /// Runs the benchmark for one parameter combination.
        /// Return value semantics depend on the EP implementation:
        ///
        /// **TensorRT-bound instances** (in-process and out-of-process): returns
        /// kernel-only time in milliseconds.
        /// Kernel-only timer starts just before the first inference launch and stops
        /// after the pipeline is drained — all pre/post processing is excluded.
        /// (The optional <paramref name="skipD2DCopy"/> flag additionally excludes the
        /// final device-to-device copy from the timed window.)
        ///
        /// **ONNX-bound instances**: returns the time in milliseconds for a fixed
        /// number of inference steps on the CPU ONNX path; per-call timing inclusive of
        /// preparation. EP-specific tuning (e.g. OpenMP settings) is applied externally by
        /// <c>MoCapPerformanceService.ApplyOnnxSettings</c>.
        /// </summary>
        /// <param name="batchSize">Number of frames per inference batch.</param>
        /// <param name="strategyName">
        /// Preprocessing strategy to benchmark. Stored in the job model and, on
        /// the UI service, used to populate the settings only once the sweep has
        /// established a definite TensorRT path; on the CPU ONNX service it selects the
        /// ONNX preprocessing directive but does not populate TensorRT-only settings.
        /// </param>
        /// <param name="skipD2DCopy">
        /// When true, the final device-to-device copy to the caller's output buffer
        /// is excluded from the timed window. <b>In-process TensorRT instances only:</b>
        /// the out-of-process variant does not own the output device buffer (the helper
        /// transfers the host-side output over IPC) and ignores this flag.
        /// </param>
        /// <param name="progress">
        /// Called once per completed sweep step (i.e. once per benchmark run,
        /// regardless of internal warm-up / inference iterations). The value passed is
        /// <c>completedSteps / totalSteps</c> in the range [0, 1]. Pass null to skip
        /// progress reporting entirely.
        /// </param>
        /// <param name="ct">Passed through to the helper process; cancels the wait for its reply.</param>
        Task<double> RunBenchmarkAsync(
            int                      batchSize,
            string                   strategyName,
            bool                     skipD2DCopy,
            IProgress<double>?       progress = null,
            CancellationToken        ct       = default);
    }
}
