/*
 * Stands in for a launch monitor by replaying XML captures from a folder given as the address. The
 * constructor checks the identifier and folder and reads tracking.xml, result.xml and idle.xml
 * once; Connect, Disconnect, Arm and Disarm do nothing. FakeStrokeAsync parses the stored text
 * into tracker states and stroke data on a timed sequence, and every property setter raises its
 * event on each assignment with no equality check. GetFakeDataFilePaths looks for a separate
 * capture file in two known places.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.GaldaRio;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.GaldaRioNew;

/// <inheritdoc />
public sealed  class TestReceiver : ILaunchMonitorReceiver
{
    /// <summary>
    /// Raw XML text of the three captures, read in the constructor and parsed again on each
    /// FakeStrokeAsync call.
    /// </summary>
    private readonly string _result;
    private readonly string _startTracking;
    private readonly string _trackingFinished;

    private LaunchData _launchData;
    private SensorState _sensorState;
    private StrokeConditions _strokeConditions;
    private StrokeData _strokeData;
    private TrackerState _trackerState;

    /// <exception cref="ArgumentNullException"></exception>
    public TestReceiver(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address, LaunchMonitorMetadata metadata)
    {
        Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        Address = address;
        Metadata = metadata;
        
        // A default address, or one whose Address is null, is rejected with ArgumentNullException
        // before any disk access.
        if (address.IsDefault() || address.Address == null) throw new ArgumentNullException(nameof(address));

        var dataFolder = new DirectoryInfo(address.Address);
        // A missing folder is logged, then reported as an ArgumentException whose message is the
        // parameter name, with a DirectoryNotFoundException inside and the folder's full path
        // attached as exception data.
        if (dataFolder.Exists == false)
        {
            Log.Collect.Info("Using repository test resources folder:\n" + dataFolder);
            throw new ArgumentException(
                nameof(address),
                new DirectoryNotFoundException()
            )
            .AddData(dataFolder.FullName, "fakeDataFolder.FullName");
        }

        // File.ReadAllText throws if any of the three files is absent, so construction succeeds
        // only when the folder holds all of them.
        _startTracking =  File.ReadAllText(Path.Combine(dataFolder.FullName, "tracking.xml"));
        _result = File.ReadAllText(Path.Combine(dataFolder.FullName, "result.xml"));
        _trackingFinished =  File.ReadAllText(Path.Combine(dataFolder.FullName, "idle.xml"));
    }

    public void Connect()
    {
        // no-op
    }

    public void Disconnect()
    {
        // no-op
    }
    
    public event Action<DisconnectReasonEnum> Disconnected;

    public event Action OnLaunchData;
    
    public event Action<string> OnRawDataReceived;

    public event Action OnSensorStateChanged;

    public event Action OnStrokeConditionsChanged;

    public event Action OnStrokeData;

    public event Action OnTrackerStateChanged;

    public LaunchMonitorAddress Address { get; }
    
    public LaunchMonitorMetadata Metadata { get; }

    public void Arm()
    {
        //no-op
    }

    public void Disarm()
    {
        //no-op
    }

    public LaunchMonitorIdentifier Identifier { get; }

    public LaunchData LaunchData
    {
        get => _launchData;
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

    public StrokeConditions StrokeConditions
    {
        get => _strokeConditions;
        private set
        {
            _strokeConditions = value;
            OnStrokeConditionsChanged?.Invoke();
        }
    }
    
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

    /// <inheritdoc />
    public async Task FakeStrokeAsync()
    {
        // One call runs this timeline: the tracking state at once, stroke data after 500 ms, then
        // after another 7000 ms (7.5 s in total) TrackComplete followed at once by the idle state;
        // OnTrackerStateChanged fires three times and OnStrokeData once.
        var parser = new GaldaRioDataParser();
        TrackerState = parser.ParseTrackerState(_startTracking);

        await Task.Delay(500);
        StrokeData = parser.ParseStrokeData(_result);

        await Task.Delay(7000);
        TrackerState = new TrackerState("TrackComplete");
        // With no equality check in the setter, listeners see TrackComplete and then the idle
        // state as two separate events.
        TrackerState = parser.ParseTrackerState(_trackingFinished);
    }

    /// <summary>
    /// Nothing is checked until the result is enumerated; then the relative test-data path,
    /// resolved against the process's current directory, is tried first and the application base
    /// directory second, yielding each file that exists, so zero, one or two paths.
    /// </summary>
    public static IEnumerable<string> GetFakeDataFilePaths()
    {
        var fakeFileName = "prostudio.xml";
        var folder = new DirectoryInfo(@"..\..\..\testdata\Fake LaunchMonitor Data\GaldaRio");

        var repoFile = Path.Combine(folder.FullName, fakeFileName);
        if (File.Exists(repoFile))
        {
             yield return repoFile;
        }
        
        var buildFile = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName, fakeFileName);
        if (File.Exists(buildFile))
        {
            yield return buildFile;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        
    }
}
