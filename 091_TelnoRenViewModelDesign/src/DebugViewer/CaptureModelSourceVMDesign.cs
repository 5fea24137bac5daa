/*
 * Stands in for a capture source that has a connection, so views can be designed without hardware.
 * The constructor wraps the given heuristics in a read-only list and binds an internal DynamicData
 * source list to the devices collection. It also fixes the problem flag to true and the data
 * interval to zero. Buffering calls finish at once, and take creation returns nothing. Dispose
 * ends the device binding subscription.
 */
using System.Collections.ObjectModel;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Model.Interfaces;
using ReactiveUI;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class CaptureModelSourceVMDesign : ReactiveObject, ICaptureModelSourceWithConnection
{
    /// <summary>
    /// With no arguments, params gives an empty array, so ProblemHeuristics is an empty collection
    /// rather than null.
    /// </summary>
    public CaptureModelSourceVMDesign( params ICaptureModelProblemHeuristic[] heuristics)
    {
        ProblemHeuristics = new ReadOnlyObservableCollection<ICaptureModelProblemHeuristic>(
            new ObservableCollection<ICaptureModelProblemHeuristic>(heuristics));

        DevicesSourceList = new SourceList<ICaptureModelSourceWithConnection>();
        // Connect plus Bind keeps _devices mirroring DevicesSourceList. The binding is made once
        // here, so assigning a different list to DevicesSourceList later does not change what
        // Devices shows.
        _sub = DevicesSourceList
            .Connect()
            .Bind(out _devices)
            .Subscribe();

        // The problem flag is set once here and the property has no setter, so views always see a
        // problem state.
        HasProblem = true;

        AvailableDataInterval = TimeInterval.Zero;
    }

    /// <summary>
    /// Both buffering calls return tasks that are already complete, so awaiting callers continue at
    /// once without any buffering taking place.
    /// </summary>
    public Task StartBufferingAsync( CancellationToken ct = default ) => Task.CompletedTask;
    public Task StopBufferingAsync() => Task.CompletedTask;

    public bool IsEnabled { get; private set; }

    public bool IsConnected { get; private set; }

    public string? Name { get; set; }

    public string? Angle { get; set; } = null;

    public string? DisplayName { get; set; }

    public DeviceType DeviceType { get; set; }

    public TimeInterval AvailableDataInterval { get; }

    private ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> _problemHeuristics;

    public ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> ProblemHeuristics
    {
        get
        {
            return _problemHeuristics;
        }
        // Assigning a new collection raises a property change only when the reference differs.
        set => this.RaiseAndSetIfChanged( ref _problemHeuristics, value );
    }

    public bool HasProblem { get; }

    public bool IsBuffering { get; set; }

    /// <summary>
    /// Returns an empty collection whatever the interval and trigger time are.
    /// </summary>
    public IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources( TimeInterval captureTimeInterval, TimeSpan triggerTime )
    {
        return [];
    }

    public void UpdateProblemHeuristics( TimeInterval triggerTimeInterval, TimeSpan triggerTime )
    {
    }

    #region Devices

    public IObservableList<ICaptureModelSourceWithConnection>? DevicesSourceList { get; set; }

    private readonly ReadOnlyObservableCollection<ICaptureModelSourceWithConnection> _devices;
    private readonly IDisposable _sub;

    public void Dispose()
    {
        _sub.Dispose();
    }

    public TimeSpan? BufferingStartTime => TimeSpan.Zero;

    public ReadOnlyObservableCollection<ICaptureModelSourceWithConnection> Devices => _devices;

    #endregion
}
