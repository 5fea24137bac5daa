using System.IO;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// A pull-based pressure pad streamer backed by an <see cref="IPressurePadSimulator"/>, the pad
/// counterpart of <see cref="ForcePlate.ForcePlateSimulatorStreamer"/>. Frames are generated on
/// demand from a high-resolution clock; the downstream reader sets the pace.
/// </summary>
public sealed class PressurePadSimulatorStreamer : IPressurePadStreamer
{
    /// <summary>
    /// One frame every 10 ms (100 Hz), so frame index n lies n × 10 ms after the epoch.
    /// </summary>
    private static readonly TimeSpan FramePeriod = TimeSpan.FromMilliseconds(10);

    /// <summary>
    /// At most two seconds of frames per Read; older pending frames are dropped when the reader
    /// falls behind.
    /// </summary>
    private const int MaxFramesPerRead = 200;

    private readonly IPressurePadLayout _layout;
    private readonly IPrecisionClockFactory _clockFactory;
    private volatile IPressurePadSimulator _simulator;
    private volatile IPrecisionClock? _clock;
    private TimeSpan _simulationEpoch;
    private long _lastEmittedFrameIndex;
    private bool _disposed;

    public PressurePadSimulatorStreamer(PressurePadIdentifier identifier, IPressurePadSimulator simulator, IPressurePadLayout layout, IPrecisionClockFactory clockFactory)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        ArgumentNullException.ThrowIfNull(simulator);
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(clockFactory);
        Identifier = identifier;
        Address = new PressurePadAddress(identifier.Identifier, identifier.Type);
        _simulator = simulator;
        _layout = layout;
        _clockFactory = clockFactory;
    }

#pragma warning disable CS0067 // A simulated pad never changes state on its own nor reports errors.
    public event Action<PPDeviceState>? StateChanged;
    public event PressurePadDeviceErrorEventHandler? Error;
#pragma warning restore CS0067

    public string Name => "Simulated pressure pad";

    public bool IsDefinitionFileLoaded => false;

    public bool IsDefinitionFileSupported => false;

    public PressurePadAddress Address { get; }

    public PressurePadIdentifier Identifier { get; }

    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Swaps the backing simulator; later reads use it, the clock runs on.
    /// </summary>
    public void UpdateSimulator(IPressurePadSimulator simulator)
    {
        ArgumentNullException.ThrowIfNull(simulator);
        _simulator = simulator;
    }

    public void Initialize()
    {
        // No hardware to initialize; the clock is started in Start().
        IsInitialized = true;
    }

    /// <summary>
    /// Starts a clock whose reading at start is frame zero. Disposing the handle stops the frames.
    /// </summary>
    public IDisposable Start()
    {
        IPrecisionClock clock = _clockFactory.CreateClock(true);
        _simulationEpoch = clock.GetTimeSpan();
        _lastEmittedFrameIndex = 0;
        _clock = clock;

        return new System.Reactive.Disposables.CompositeDisposable(
            System.Reactive.Disposables.Disposable.Create(() => _clock = null),
            clock);
    }

    public IReadOnlyList<RawPressureSample> Read()
    {
        IPrecisionClock? clock = _clock;
        if (clock is null)
        {
            return Array.Empty<RawPressureSample>();
        }

        // Integer division floors, so a partial frame period is emitted on a later Read.
        long currentFrameIndex = (clock.GetTimeSpan() - _simulationEpoch).Ticks / FramePeriod.Ticks;
        if (currentFrameIndex <= _lastEmittedFrameIndex)
        {
            return Array.Empty<RawPressureSample>();
        }

        long firstFrameIndex = Math.Max(_lastEmittedFrameIndex, currentFrameIndex - MaxFramesPerRead);
        var frames = new List<RawPressureSample>((int)(currentFrameIndex - firstFrameIndex));
        // One simulator for the whole batch, even if UpdateSimulator runs meanwhile.
        IPressurePadSimulator simulator = _simulator;
        for (long frameIndex = firstFrameIndex; frameIndex < currentFrameIndex; frameIndex++)
        {
            // The simulator gets the time since the epoch; the frame carries the clock time.
            TimeSpan frameTime = TimeSpan.FromTicks(frameIndex * FramePeriod.Ticks);
            var grid = new int[_layout.Rows, _layout.Columns];
            simulator.FillGrid(frameTime, grid);
            frames.Add(new RawPressureSample(grid, null, 1.0, _simulationEpoch + frameTime));
        }

        _lastEmittedFrameIndex = currentFrameIndex;
        return frames;
    }

    public LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationFile) => LoadDefinitionFileResult.NotSupported;

    public void UnloadDefinitionFile()
    {
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _clock?.Dispose();
    }
}
