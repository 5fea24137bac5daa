using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Builds benchmark services bound to a specific Execution Provider. Workflow code
    /// requests a matching service with <see cref="Create"/>.
    /// </summary>
    public interface IMocapPerformanceBenchmarkServiceFactory
    {
        /// <summary>
        /// Returns a service that benchmarks (and later applies) settings for the
        /// given EP. Throws if no handler is registered for the EP.
        /// </summary>
        IMocapPerformanceBenchmarkService Create(ExecutionProviderEnum executionProvider);
    }
}
