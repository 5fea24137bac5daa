/*
 * Replays a recorded launch monitor stroke from three XML files instead of talking to hardware.
 * The constructor picks a data folder, reads tracking.xml, result.xml and idle.xml into strings,
 * and replays them once; FakeStroke replays them again. A replay pushes parsed values through the
 * private property setters. Each setter raises its matching event synchronously, so subscribers
 * see tracker start, stroke data, completion and idle in that order.
 */
using System;
using System.IO;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
  public class GaldaRioTestDevice : ILaunchMonitorDevice, IDataAgnosticDevice, IDisposable
  {
    private readonly string _startTracking;
    private readonly string _trackingFinished;
    private readonly string _result;

    private SensorState _sensorState;
    private TrackerState _trackerState;
    private LaunchData _launchData;
    private StrokeData _strokeData;
    private StrokeConditions _strokeConditions;


    public GaldaRioTestDevice()
    {
      DirectoryInfo di = null;
      // The relative repository path is tried first and the application base folder is the
      // fallback. The three XML files must sit in whichever folder is chosen, or File.ReadAllText
      // throws.
      var testDir = new DirectoryInfo(@"..\..\..\..\TestResources\Fake LaunchMonitor Data\GaldaRio");
      if (testDir.Exists)
      {
        di = testDir;
        Log.Collect.Info("MotionPlateTestDevices.MotionPlateTestDevices(): Using repository test resources folder:"
          + "\n" + di);
      }
      else
      {
        testDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        if (testDir.Exists)
        {
          di = testDir;
          Log.Collect.Info("GaldaRioTestDevice.GaldaRioTestDevice(): Using executing folder:" + "\n" + di);
        }
      }

      if ((di != null) && di.Exists)
      {
        // This flag only shows that a folder was found: Connect does nothing and IsAvailable
        // always returns true.
        IsDeviceConnected = true;

        _startTracking = File.ReadAllText(Path.Combine(di.FullName, "tracking.xml"));
        _result = File.ReadAllText(Path.Combine(di.FullName, "result.xml"));
        _trackingFinished = File.ReadAllText(Path.Combine(di.FullName, "idle.xml"));
        // Events raised during this first replay reach no handler, since nothing can subscribe
        // before the constructor returns.
        ParseData();
      }
    }

    #region Implementation of ILaunchMonitorDevice

    public bool IsDeviceConnected { get; private set; }

    public bool IsDriverInstalled
    {
      get { return true; }
    }

    public bool IsLibraryInstalled
    {
      get { return true; }
    }

    public event Action ConnectedChanged;
    public event Action OnSensorStateChanged;
    public event Action OnTrackerStateChanged;
    public event Action OnLaunchData;
    public event Action OnStrokeData;
    public event Action OnStrokeConditionsChanged;
    public event Action OnClientClosed;

    public SensorState SensorState
    {
      get { return _sensorState; }
      private set
      {
        _sensorState = value;
        if (OnSensorStateChanged != null)
          OnSensorStateChanged();
      }
    }

    public TrackerState TrackerState
    {
      get { return _trackerState; }
      private set
      {
        _trackerState = value;
        if (OnTrackerStateChanged != null)
          OnTrackerStateChanged();
      }
    }

    public LaunchData LaunchData
    {
      get { return _launchData; }
      private set
      {
        _launchData = value;
        if (OnLaunchData != null)
          OnLaunchData();
      }
    }

    public StrokeData StrokeData
    {
      get { return _strokeData; }
      private set
      {
        _strokeData = value;
        if (OnStrokeData != null)
          OnStrokeData();
      }
    }

    public StrokeConditions StrokeConditions
    {
      get { return _strokeConditions; }
      private set
      {
        _strokeConditions = value;
        if (OnStrokeConditionsChanged != null)
          OnStrokeConditionsChanged();
      }
    }

    public LaunchMonitorType LaunchMonitorType
    {
      get { return LaunchMonitorType.Galdario; }
    }

    #endregion

    #region Implementation of ILaunchMonitorDevice

    public bool IsAvailable()
    {
      return true;
    }

    void ILaunchMonitorDevice.Connect()
    {
    }
    
    #endregion

    public void FakeStroke()
    {
      // Blocks the calling thread for about one second, because of the two 500 ms pauses in
      // ParseData.
      ParseData();
    }

    private void ParseData()
    {
      var parser = new GaldaRioDataParser();

      TrackerState = parser.ParseTrackerState(_startTracking);

      System.Threading.Thread.Sleep(500);

      StrokeData = parser.ParseStrokeData(_result);

      System.Threading.Thread.Sleep(500);
      
      // TrackComplete is set as its own state before the idle state parsed from idle.xml.
      // OnTrackerStateChanged therefore fires twice here, and listeners see the completion step.
      TrackerState = new TrackerState { StateString = "TrackComplete" };
      TrackerState = parser.ParseTrackerState(_trackingFinished);

    }

    public void Dispose()
    {
    }
  }
}
