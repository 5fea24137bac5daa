/*
 * Replays a stored XML message in place of a live receiver, using the E6 parser. The constructor
 * reads the file named by the address once, and SendFakeShot raises tracker and stroke events in a
 * fixed, timed order. Connect, Disconnect, Arm and Disarm do nothing, and Dispose only marks the
 * instance as disposed.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.BriteTix.TruGolfE6;

public sealed class ReceiverFakeTrueGolfE6 : ILaunchMonitorReceiver, IDisposable, ILaunchMonitorReceiverFake
{
    private readonly string _fakeMessage;
    private bool _isDisposed;
    private LaunchData? _launchData;
    private SensorState? _sensorState;
    private StrokeConditions? _strokeConditions;
    private StrokeData? _strokeData;
    private TrackerState? _trackerState;

    /// <summary>
    /// Throws ArgumentNullException when the address is null and FileNotFoundException when the
    /// file is missing.
    /// </summary>
    public ReceiverFakeTrueGolfE6(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address, LaunchMonitorMetadata metadata)
    {
        Identifier = identifier;
        Address = address;
        Metadata = metadata;
        var filePath = address.Address ?? throw new ArgumentNullException(nameof(address), "File/address is null");
        if (!File.Exists(filePath)) throw new FileNotFoundException("File/address does not exist");
        _fakeMessage = File.ReadAllText(filePath);
    }

    public event Action? OnLaunchData;
    public event Action<string>? OnRawDataReceived;
    public event Action? OnSensorStateChanged;
    public event Action? OnStrokeConditionsChanged;
    public event Action? OnStrokeData;
    public event Action? OnTrackerStateChanged;

    public LaunchMonitorAddress Address { get; }
    public LaunchMonitorMetadata Metadata { get; }
    public void Arm() { }
    public void Disarm() { }

    public LaunchMonitorIdentifier Identifier { get; }

    /// <summary>
    /// Setters store first and raise the matching event second, so subscribers read the new value.
    /// </summary>
    public LaunchData? LaunchData
    {
        get { return _launchData; }
        private set { _launchData = value; OnLaunchData?.Invoke(); }
    }

    public SensorState? SensorState
    {
        get { return _sensorState; }
        private set { _sensorState = value; OnSensorStateChanged?.Invoke(); }
    }

    public StrokeConditions? StrokeConditions
    {
        get { return _strokeConditions; }
        private set { _strokeConditions = value; OnStrokeConditionsChanged?.Invoke(); }
    }

    public StrokeData? StrokeData
    {
        get { return _strokeData; }
        private set { _strokeData = value; OnStrokeData?.Invoke(); }
    }

    public TrackerState? TrackerState
    {
        get { return _trackerState; }
        private set { _trackerState = value; OnTrackerStateChanged?.Invoke(); }
    }

    /// <summary>
    /// Looks for trugolf-e6.xml under a path relative to the working directory and then in the
    /// application base directory; each existing file is yielded, so a caller may get none, one or
    /// both.
    /// </summary>
    public static IEnumerable<string> GetFakeDataFilePaths()
    {
        const string fakeFileName = "trugolf-e6.xml";

        var repositoryRelativeTestDataRoot = new DirectoryInfo(@"..\..\..\testdata\Fake LaunchMonitor Data\BriteTix");
        var repositoryFile = Path.Combine(repositoryRelativeTestDataRoot.FullName, fakeFileName);
        if (File.Exists(repositoryFile))
            yield return repositoryFile;

        var localFile = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName, fakeFileName);
        if (File.Exists(localFile))
            yield return localFile;
    }

    public void Connect() { }
    public void Disconnect() { }
    public event Action<DisconnectReasonEnum>? Disconnected;
    /// <summary>
    /// Repeat calls return at once; the flag is set in a finally block.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try { }
        finally { _isDisposed = true; }
    }

    /// <summary>
    /// Sequence: TrackConfirmed, 500 ms pause, StrokeData, 500 ms pause, TrackComplete. LaunchData
    /// is left untouched, and any exception, including one from parsing, is logged instead of
    /// rethrown.
    /// </summary>
    public async Task SendFakeShot()
    {
        try
        {
            var parser = new BriteTixTruGolfE6DataParser();

            TrackerState = new TrackerState("TrackConfirmed");
            await Task.Delay(500);

            // Unlike the live receiver, only the stroke is parsed here.
            StrokeData = parser.ParseStrokeData(_fakeMessage);
            await Task.Delay(500);

            TrackerState = new TrackerState("TrackComplete");
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Exception occurred.");
        }
    }
}
