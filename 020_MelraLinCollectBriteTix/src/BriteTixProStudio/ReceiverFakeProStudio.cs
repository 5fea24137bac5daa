/*
 * Stands in for a live receiver by replaying one stored XML shot message. The constructor reads
 * the file named by the address. SendFakeShot then steps through tracker states around a parsed
 * stroke, and each property set raises its matching event. Connection and arming calls do nothing.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.BriteTix.BriteTixProStudio;

public sealed class ReceiverFakeProStudio : ILaunchMonitorReceiver, IDisposable, ILaunchMonitorReceiverFake
{
    private readonly string _fakeMessage;
    private LaunchData? _launchData;
    private SensorState? _sensorState;
    private StrokeConditions? _strokeConditions;
    private StrokeData? _strokeData;
    private TrackerState? _trackerState;

    /// <summary>
    /// Throws when the address is null or names no existing file; the text is read once here and
    /// reused for every fake shot.
    /// </summary>
    public ReceiverFakeProStudio(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address, LaunchMonitorMetadata metadata)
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
    /// Each private setter stores the value before raising its event, so handlers reading the
    /// property see the new value.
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
    /// The relative path resolves against the current working directory, and the application base
    /// directory is checked next, so zero, one or two paths may be yielded, the repository copy
    /// first.
    /// </summary>
    public static IEnumerable<string> GetFakeDataFilePaths()
    {
        const string fakeFileName = "prostudio.xml";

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
    public void Dispose() { }

    /// <summary>
    /// Sets TrackConfirmed, waits 500 ms, sets StrokeData, waits 500 ms, then sets TrackComplete;
    /// LaunchData is never set here. Exceptions are logged and not rethrown.
    /// </summary>
    public async Task SendFakeShot()
    {
        try
        {
            var parser = new BriteTixProStudioDataParser();

            TrackerState = new TrackerState("TrackConfirmed");
            await Task.Delay(500);

            // A null parse result is still assigned, so OnStrokeData fires with no stroke.
            StrokeData = parser.GetProStudioData(_fakeMessage);
            await Task.Delay(500);

            TrackerState = new TrackerState("TrackComplete");
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Exception occurred.");
        }
    }
}
