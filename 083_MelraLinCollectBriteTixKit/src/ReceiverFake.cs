/*
 * Stands in for a launch monitor receiver. It loads one recorded shot from the JSON file named by
 * the address and replays it through the same state properties and events a live receiver exposes.
 * Each state property's private setter stores the value and then raises its matching event, so
 * assigning a property is how the replay notifies listeners. Connect and Arm only publish a sensor
 * state string, and SendFakeShot drives the shot sequence. Static helpers list candidate JSON
 * files in the test data folders and check whether an address is one of them.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.BriteTixKit;

/// <summary>
/// Fake receiver that replays captured BriteTix KIT shot data from testdata JSON files.
/// </summary>
public sealed class ReceiverFake : ILaunchMonitorReceiver, ILaunchMonitorReceiverFake
{
    /// <summary>
    /// Appended to each search path in GetFakeDataFilePaths.
    /// </summary>
    private const string TestDataSubfolder = "BriteTixKit";

    /// <summary>
    /// Loaded once in the constructor, so every SendFakeShot call replays the same shot.
    /// </summary>
    private readonly BriteTixKitShotData _shotData;
    private LaunchData _launchData;
    private SensorState _sensorState;
    private StrokeData _strokeData;
    private TrackerState _trackerState;

    public ReceiverFake(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address, LaunchMonitorMetadata metadata)
    {
        Identifier = identifier;
        Address = address;
        Metadata = metadata;

        // The address string is used as a file path; an empty or missing file throws here, before
        // any loading.
        var filePath = address.Address;
        if (string.IsNullOrEmpty(filePath))
            throw new ArgumentNullException(nameof(address), "File path is null or empty");

        if (!System.IO.File.Exists(filePath))
            throw new System.IO.FileNotFoundException($"Shot data file not found: {filePath}");

        _shotData = BriteTixKitShotData.LoadFromFile(filePath);
        Log.Collect.Debug($"Loaded fake BriteTix KIT shot data from {filePath}");
    }

    public LaunchMonitorAddress Address { get; }
    public LaunchMonitorMetadata Metadata { get; }
    public LaunchMonitorIdentifier Identifier { get; }

    public LaunchData LaunchData
    {
        get => _launchData;
        // Stores the value before invoking OnLaunchData, so handlers that read LaunchData see the
        // new value.
        private set
        {
            _launchData = value;
            OnLaunchData?.Invoke();
        }
    }

    public SensorState SensorState
    {
        get => _sensorState;
        private set
        {
            _sensorState = value;
            OnSensorStateChanged?.Invoke();
        }
    }

    public StrokeConditions StrokeConditions => null;

    public StrokeData StrokeData
    {
        get => _strokeData;
        private set
        {
            _strokeData = value;
            OnStrokeData?.Invoke();
        }
    }

    public TrackerState TrackerState
    {
        get => _trackerState;
        private set
        {
            _trackerState = value;
            OnTrackerStateChanged?.Invoke();
        }
    }

    public event Action OnLaunchData;
    public event Action<string> OnRawDataReceived;
    public event Action OnSensorStateChanged;
    public event Action OnStrokeConditionsChanged;
    public event Action OnStrokeData;
    public event Action OnTrackerStateChanged;
    public event Action<DisconnectReasonEnum> Disconnected;

    public void Arm()
    {
        SensorState = new SensorState { StateString = "Ready (Fake)" };
    }

    public void Disarm()
    {
    }

    public void Connect()
    {
        SensorState = new SensorState { StateString = "Connected (Fake)" };
    }

    public void Disconnect()
    {
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Sends fake shot data through the event pipeline with simulated delays.
    /// </summary>
    public async Task SendFakeShot()
    {
        try
        {
            // Replays in order: "Tracking", launch data after 300 ms, stroke data without
            // trajectory after another 200 ms, then after 500 ms stroke data with trajectory and
            // "TrackComplete", about one second in all.
            Log.Collect.Debug($"Sending fake BriteTix KIT shot: {_shotData.ShotId}");
            OnRawDataReceived?.Invoke($"Fake Shot: {_shotData.ShotId}");

            TrackerState = new TrackerState("Tracking");
            await Task.Delay(300);

            LaunchData = ParseLaunchData();
            await Task.Delay(200);

            // OnStrokeData fires twice per shot: first without trajectory, then the full version
            // replaces it.
            StrokeData = ParseStrokeData(false);
            await Task.Delay(500);

            StrokeData = ParseStrokeData(true);
            TrackerState = new TrackerState("TrackComplete");

            Log.Collect.Debug("Fake shot completed");
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so an awaiting caller sees normal
            // completion even if parsing fails partway and some events were already raised.
            Log.Collect.Error(ex, "Error sending fake BriteTix KIT shot");
        }
    }

    private LaunchData ParseLaunchData()
    {
        return BriteTixKitDataParser.ParseLaunchDataFromRecording(_shotData);
    }

    private StrokeData ParseStrokeData(bool includeTrajectory)
    {
        return BriteTixKitDataParser.ParseStrokeDataFromRecording(_shotData, includeTrajectory);
    }

    /// <summary>
    /// Gets all fake data file paths from standard test data locations.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<string> GetFakeDataFilePaths()
    {
        // Searched in order: three levels up from the working directory, then testdata under the
        // base directory, then the subfolder directly under the base directory. Missing
        // directories are skipped.
        var searchPaths = new[]
        {
            System.IO.Path.Combine("..", "..", "..", "testdata", "Fake LaunchMonitor Data", TestDataSubfolder),
            System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "testdata", "Fake LaunchMonitor Data", TestDataSubfolder),
            System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, TestDataSubfolder),
        };

        foreach (var basePath in searchPaths)
        {
            if (!System.IO.Directory.Exists(basePath))
                continue;

            // Only top-level *.json files are yielded, lazily, as each directory is reached.
            foreach (var file in System.IO.Directory.EnumerateFiles(basePath, "*.json"))
                yield return file;
        }
    }

    /// <summary>
    /// Checks if the given address is a fake data file path (JSON in BriteTixKit subfolder).
    /// </summary>
    public static bool IsFakeDataPath(string address)
    {
        if (string.IsNullOrEmpty(address))
            return false;

        // Compares against paths exactly as yielded, ignoring case but with no path normalization,
        // so an address matches the relative search path only if spelled the same way. It stops at
        // the first match.
        using var enumerator = GetFakeDataFilePaths().GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (string.Equals(enumerator.Current, address, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
