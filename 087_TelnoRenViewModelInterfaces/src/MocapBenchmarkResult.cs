/*
 * Records one benchmark run of a strategy for an execution provider, batch size and batch mode.
 * The run holds either a measured FPS with a winner flag or the exception that stopped it. The
 * failure constructor sets FPS to NaN and IsWinner to false, and IsSuccess checks both conditions.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces
{
    public sealed class MocapBenchmarkResult
    {
        public MocapBenchmarkResult(ExecutionProviderEnum executionProvider, string strategyName, int batchSize, string batchMode, double fps, bool isWinner)
        {
            this.ExecutionProvider = executionProvider;
            this.StrategyName = strategyName;
            this.BatchSize = batchSize;
            this.BatchMode = batchMode;
            this.FPS = fps;
            this.IsWinner = isWinner;
        }

        public MocapBenchmarkResult(ExecutionProviderEnum executionProvider, string strategyName, int batchSize, string batchMode, Exception exception)
        {
            this.ExecutionProvider = executionProvider;
            this.StrategyName = strategyName;
            this.BatchSize = batchSize;
            this.BatchMode = batchMode;
            this.Exception = exception;
            this.FPS = double.NaN;
            this.IsWinner = false;
        }

        public ExecutionProviderEnum ExecutionProvider { get; }

        public string StrategyName { get; }

        public int BatchSize { get; }

        public string BatchMode { get; }

        public double FPS { get; }

        /// <summary>
        /// The only settable property, so the winner flag can change after construction.
        /// </summary>
        public bool IsWinner { get; set; }

        public Exception? Exception { get; }

        /// <summary>
        /// A result built by the success constructor with a NaN fps also reports false here.
        /// </summary>
        public bool IsSuccess => this.Exception == null && !double.IsNaN(this.FPS);
    }
}
