/*
 * Contracts for capture sources. A source starts and stops buffering asynchronously and creates
 * take capture sources for a capture interval and trigger time. It updates its problem heuristics
 * with the same interval and time pair. The sub-interfaces add a buffering flag, available data
 * for an interval, and a connection flag.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Types;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace TelnoRen.Model.Interfaces {
    public interface ICaptureModelSource: IReactiveObject, Splat.IEnableLogger, IDisposable {
        /// <summary>
        /// Null when no buffering start time is available.
        /// </summary>
        TimeSpan? BufferingStartTime { get; }

        bool HasProblem { get; }

        bool IsEnabled { get; }

        string Name { get; }

        DeviceType DeviceType { get; }

        ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> ProblemHeuristics { get; }

        IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval, TimeSpan triggerTime);

        Task StartBufferingAsync(CancellationToken ct = default);

        Task StopBufferingAsync();

        void UpdateProblemHeuristics(TimeInterval triggerTimeInterval, TimeSpan triggerTime);
    }


    public interface ICaptureModelSourceBuffering: ICaptureModelSource {
        bool IsBuffering { get; }
    }


    /// <summary>
    /// Adds the data interval a source has available, which is nullable, and whether it has data;
    /// UpdateAvailableData takes the same trigger arguments.
    /// </summary>
    public interface ICaptureModelSourceInterval: ICaptureModelSource {
        TimeInterval? AvailableDataInterval { get; }

        bool HasDataForInterval { get; }

        void UpdateAvailableData(TimeInterval triggerTimeInterval, TimeSpan triggerTime);
    }


    public interface ICaptureModelSourceWithConnection: ICaptureModelSource {
        bool IsConnected { get; }
    }
}
