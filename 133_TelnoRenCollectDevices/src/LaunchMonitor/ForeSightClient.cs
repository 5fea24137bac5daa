/*
 * Turns events from a native launch-monitor SDK into stroke results: a callback registered in the
 * constructor reads each event's ID and hands shot, spin and status events to their handlers. Shot
 * and spin handlers fill the shared _ballStart launch record, and the one that matches WaitForSpin
 * calls CalculateBallFlight. That method polls the SDK for trajectory points in real-time batches
 * until the ball goes below ground, then publishes StrokeData. TrackerState and StrokeData raise
 * their events whenever a new value is assigned, so listeners see "Tracking", then "TrackComplete"
 * and the new stroke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using EltaZa.LightingControl;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Model.Common;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Math;


namespace TelnoRen.Collect.Devices.LaunchMonitor
{
  public class ForeSightClient : ILaunchMonitorDevice, IDataAgnosticDevice
  {
    #region Private constants

    private const double MetersToYards = 1.0936133;
    private const double MpsToMph = 2.23693629;
    private const float TimeStep = 0.01f;
    private const double AirPressurePsi = 14.696;
    private const uint StatusConnected = 1;
    private const uint StatusDisconnected = 2;
    #endregion

    #region Private variables

    private readonly string _fsLibraryVersNum = string.Empty;

    /// <summary>
    /// Held in a field so the delegate stays reachable while the SDK keeps its native pointer; a
    /// delegate given only to native code can otherwise be garbage-collected.
    /// </summary>
    private readonly ForesightSdk.FsEventCallack _fsLibEventCb;

    /// <summary>
    /// Initial ball flight paramters
    /// </summary>
    private ForesightSdk.BallFlightStart _ballStart;

    /// <summary>
    /// Runs only around the SDK's StartBallFlight and GetBallFlightSegment calls and is never reset
    /// here, so its elapsed time adds up across shots.
    /// </summary>
    private Stopwatch _sw = new Stopwatch();

    /// <summary>
    /// Set once, to the SDK time in milliseconds at the moment the running point count first
    /// reaches 200; the "&lt;= 0" test stops later shots from overwriting it.
    /// </summary>
    private long _first200;

    private bool _initialized = false;
    private bool _isDeviceConnected;

    private bool _isDriverInstalled;
    private bool _isLibraryInstalled;

    private int _positionIndex = 0;

    /// <summary>
    /// Added to the trajectory clock in CalculateBallFlight, so a nonzero value moves the first
    /// batch request that many seconds ahead.
    /// </summary>
    private double _secondsSinceContact;

    private TelnoRen.Collect.Interfaces.Structures.StrokeData _strokeData;

    private TelnoRen.Collect.Interfaces.TrackerState _trackerState;
    private double _windDirectionDeg;
    private double windSpeedMph;

    #endregion

    #region Constructor

    public ForeSightClient()
    {
      TrackerState = new TrackerState();

      const uint Flags = 0;

      // Codes -3 to -1 mark the library as not installed and 0 marks the SDK ready; any other code
      // leaves both flags at their defaults.
      var ret = ForesightSdk.Initialize(null, Flags);
      this._ballStart = new ForesightSdk.BallFlightStart();

      switch (ret)
      {
          case -3:
            IsLibraryInstalled = false;
              break;
          case -2:
            IsLibraryInstalled = false;
              break;
          case -1:
            IsLibraryInstalled = false;
              break;
          case 0:
              _initialized = true;
              break;
      }

      #region Get library version

      ForesightSdk.GetVersionString(ref _fsLibraryVersNum);

      #endregion

      #region foresight library event callback
      this._fsLibEventCb = UsbCallback;

      ForesightSdk.SetEventCallback(this._fsLibEventCb);

      #endregion
      // With this default the spin event, not the shot event, triggers the flight calculation.
      WaitForSpin = true;
    }

    #endregion

    #region Public Properties

    public List<IBallTrajectoryPoint> BallFlightData { get; set; }
    public string ShotResult { get; private set; }

    public string Status { get; private set; }
    public string BallStartStatus { get; private set; }

    public string SdkVersion
    {
      get
      {
        return GetVersion();
      }
    }

    public bool WaitForSpin { get; set; }

    public bool StartFromZero { get; set; }

    public int SelectedHandicap { get; set; }

    public bool IsReplayEnabled { get; set; }

    /// <summary>
    /// Queries the monitor before answering, so the result can raise ConnectedChanged as a side
    /// effect; Connect does the same query and nothing more.
    /// </summary>
    public bool IsAvailable()
    {
      LaunchMonitorStatusChanged();
      return _isDeviceConnected;
    }

    public void Connect()
    {
      LaunchMonitorStatusChanged();
    }

    public event Action ConnectedChanged;
    public event Action OnSensorStateChanged;
    public event Action OnTrackerStateChanged;
    public event Action OnLaunchData;
    public event Action OnStrokeData;
    public event Action OnStrokeConditionsChanged;
    public SensorState SensorState { get; private set; }

    public TrackerState TrackerState
    {
      get
      {
        return _trackerState;
      }
      private set
      {
        // Assigning a new instance always raises the event unless it compares equal to the current
        // one, so every state change in the handlers reaches listeners.
        if (_trackerState == value) return;
        _trackerState = value;

        var onTrackerStateChanged = OnTrackerStateChanged;
        if (onTrackerStateChanged != null)
          onTrackerStateChanged();
      }
    }

    public LaunchData LaunchData { get; private set; }

    public StrokeData StrokeData
    {
      get
      {
        return _strokeData;
      }
      private set
      {
        if (_strokeData == value) return;
        _strokeData = value;

        var onStrokeDataChanged = OnStrokeData;
        if (onStrokeDataChanged != null)
          onStrokeDataChanged();
      }
    }

    public StrokeConditions StrokeConditions { get; private set; }

    public LaunchMonitorType LaunchMonitorType
    {
      get
      {
        return LaunchMonitorType.ForeSight;
      }
    }

    public event Action OnClientClosed;
    public bool IsDeviceConnected
    {
      get { return _isDeviceConnected; }
    }

    public bool IsDriverInstalled { get; private set; }
    public bool IsLibraryInstalled { get; private set; }

    public void Dispose() {
    }
    #endregion

    #region private methods
    /// <summary>
    /// The first 32-bit integer of the event block is the event ID; IDs not listed are ignored, and
    /// the method returns 0 in every case.
    /// </summary>
    private int UsbCallback(IntPtr pEventInfo, IntPtr context)
    {
      var currentType = (ForesightSdk.SimulatorEventId)Marshal.ReadInt32(pEventInfo);

      switch (currentType)
      {
        case ForesightSdk.SimulatorEventId.LaunchMonitorStatusChanged:
          LaunchMonitorStatusChanged();
          break;
        case ForesightSdk.SimulatorEventId.ShotReceived:
          ForesightSdk.ShotData shotData = ForesightSdk.ParseShotReceived(pEventInfo);
          LaunchMonitorShotReceived(shotData);
          break;
        case ForesightSdk.SimulatorEventId.SpinReceived:
          ForesightSdk.SpinData spinData = ForesightSdk.ParseSpinReceived(pEventInfo);
          LaunchMonitorSpinReceived(spinData);
          break;
        case ForesightSdk.SimulatorEventId.ScreenImpact:
          ForesightSdk.ScreenImpactData impactInfo = ForesightSdk.ParseImpactReceived(pEventInfo);
          LaunchMonitorScreenImpactReceived(impactInfo);
          break;
      }

      return 0;
    }

    private void LaunchMonitorScreenImpactReceived(ForesightSdk.ScreenImpactData impactInfo)
    {
      var timeStamp = string.Format("Screen impact received at {0} ms", impactInfo.TimeFromContactToScreenMs);
    }
    
    private void LaunchMonitorSpinReceived(ForesightSdk.SpinData spinData)
    {
      var temp = new ForesightSdk.SpinData
      {
          BackSpinRpm = spinData.BackSpinRpm,
          SideSpinRpm = spinData.SideSpinRpm
      };
      _ballStart.BackSpinRpm = temp.BackSpinRpm;
      _ballStart.SideSpinRpm = temp.SideSpinRpm;

      // Spin from this event replaces the spin values the shot carried, and the flight is computed
      // from the launch data already stored by the shot handler, including the BallFlightData list
      // it creates.
      if (WaitForSpin)
      {
        this.TrackerState = new TrackerState() { StateString = "Tracking" };
        CalculateBallFlight();
        this.TrackerState = new TrackerState() { StateString = "TrackComplete" };
      }
    }

    /// <summary>
    /// This function handles when a shot is received by the simulator. The launch
    /// parameters of the shot are stored, and unless the client waits for spin data,
    /// the ball flight is calculated right away.
    /// </summary>
    /// <param name="shotData"></param>
    private void LaunchMonitorShotReceived(ForesightSdk.ShotData shotData)
    {
      // A fresh list per shot means the previous StrokeData keeps its own points when this shot's
      // points are added.
      BallFlightData = new List<IBallTrajectoryPoint>();
      string timeStamp = string.Format("Shot# {0}, Az: {1:F2}, El: {2:F2}", shotData.ShotID,
        shotData.AzimuthDegrees, shotData.ElevationDegrees);

      //save the start positions and ball parameters
      _ballStart.XstartPosMeters = shotData.XstartMeters;
      _ballStart.YstartPosMeters = shotData.YstartMeters;
      _ballStart.ZstartPosMeters = shotData.ZstartMeters;
      _ballStart.BallSpeedMeterPerSec = shotData.SpeedMetersPerSecond;
      _ballStart.ElevationDeg = shotData.ElevationDegrees;
      _ballStart.AzimuthDeg = shotData.AzimuthDegrees;
      _ballStart.SideSpinRpm = shotData.SideSpinRpm;
      _ballStart.BackSpinRpm = shotData.BackSpinRpm;

      // Without waiting, the flight is computed at once from the spin values that came with the
      // shot.
      if (!WaitForSpin)
      {
        TrackerState = new TrackerState() { StateString = "Tracking" };
        CalculateBallFlight();
        TrackerState = new TrackerState() { StateString = "TrackComplete" };
      }
    }
    private void LaunchMonitorStatusChanged()
    {
      bool wasConnected = _isDeviceConnected;
        ForesightSdk.LaunchMonitorStatus status = new ForesightSdk.LaunchMonitorStatus();
        // Asks for monitor index 0 only.
        int ret = ForesightSdk.GetLaunchMonitorStatus(0, ref status);

      // Only flag values 1 and 2 change the connection state; any other value leaves it as it was
      // and raises nothing.
      if (status.StausFlags == StatusConnected
        || status.StausFlags == StatusDisconnected)
      {
        _isDeviceConnected = (status.StausFlags == StatusConnected);

        // ConnectedChanged is raised only on a real transition, so repeated polls that report the
        // same state stay silent.
        if (_isDeviceConnected != wasConnected && ConnectedChanged != null)
            ConnectedChanged();

        if (!_isDeviceConnected)
        {
          Dispose();
        }
      }
    }

    #endregion
    
    private static string GetVersion()
    {
      var ver = Assembly.GetExecutingAssembly().GetName().Version;
      return ver.ToString();
    }

    #region Static Methods

    /// <summary>
    /// Initializes the SDK itself, so it can be called without creating a client.
    /// </summary>
    public static bool IsAvailableStatic()
    {
      uint flags = 0;

      ForesightSdk.Initialize(null, flags);
      ForesightSdk.LaunchMonitorStatus status = new ForesightSdk.LaunchMonitorStatus();
      ForesightSdk.GetLaunchMonitorStatus(0, ref status);

      return (status.StausFlags == StatusConnected);
    }

    private static double GetNowInSeconds()
    {
      // Seconds from an arbitrary origin; only differences between two readings carry meaning.
      return (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency;
    }

    #endregion

    private void CalculateBallFlight()
    {
      double _now = ForeSightClient.GetNowInSeconds();

      // Subtracting this offset below makes _currentTime count seconds since this call began, plus
      // _secondsSinceContact.
      double _deltaTime = _now - _secondsSinceContact;

      double startTimeSeconds = 0.0;
      int currentDataCount = 0;

      //convert mph to mps
      float fsWindSpeed = (float)(windSpeedMph * 0.44704);
      ForesightSdk.SetBallFlightEnvironment(fsWindSpeed, (float)_windDirectionDeg, (float)AirPressurePsi);

      bool _done = false;

      _sw.Start();
      ForesightSdk.StartBallFlight(_ballStart);
      _sw.Stop();


      do
      {
        double _currentTime = GetNowInSeconds() - _deltaTime;

        // Truncates to whole 0.01 s steps: 0.127 s elapsed past startTimeSeconds gives 12
        // segments, so batches hold at least 10 points (0.1 s of flight).
        int numSeg = (int)((_currentTime - startTimeSeconds) / ForeSightClient.TimeStep);

        if (numSeg < 10) //segment count < MIN
        {
          Thread.Sleep(5);
        }
        else
        {
          ForesightSdk.BallPosition[] fsLibBallPositions = new ForesightSdk.BallPosition[numSeg];

          _sw.Start();
          // numSeg is passed by ref and may come back lower, which is why only that many array
          // entries are read below.
          int status = ForesightSdk.GetBallFlightSegment(startTimeSeconds, ForeSightClient.TimeStep, fsLibBallPositions, ref numSeg);
          _sw.Stop();

          currentDataCount += numSeg;

          // The next batch starts right after the last point received: 12 points in total put it
          // at 0.12 s.
          startTimeSeconds = ForeSightClient.TimeStep * currentDataCount;

          if (currentDataCount >= 200 && _first200 <= 0)
          {
            _first200 = _sw.ElapsedMilliseconds;
          }

          // A nonzero status ends the loop with whatever points were already collected.
          if (status != 0)
          {
            break;
          }

          // This iterates over only the count that was returned in numSeg.
          foreach (var pos in fsLibBallPositions.Take(numSeg))
          {
            // The first point below ground (Y < 0) ends the flight; it and the rest of the batch
            // are not stored.
            if (pos.Y < 0.0f)
            {
              _done = true;
              break;
            }

            // SDK X and Z are swapped here, so the stored X is the SDK's Z axis and the stored Z
            // is the SDK's X axis.
            var currentPosition = new BallTrajectoryPoint()
            {
              Time = pos.Time,
              Z = pos.X,
              Y = pos.Y,
              X = pos.Z
            };
            BallFlightData.Add(currentPosition);
          }
        }
      }
      while (!_done);
      double carry = 0.0;
      double side = 0.0;
      // Carry and side come from the last stored point, or stay 0 when no point was stored.
      var lastPos = BallFlightData.LastOrDefault();
      if (lastPos != null)
      {
        carry = lastPos.X;
        side = lastPos.Z;
      }

      // Axis tilt from the two spin parts: side 1000 and back 3000 rpm give atan2(1000, 3000),
      // about 18.43 degrees.
      double calculatedSpinAxis = MathUtils.ToDegrees(Math.Atan2(_ballStart.SideSpinRpm, _ballStart.BackSpinRpm));
      double radians = MathUtils.ToRadians(calculatedSpinAxis);
      // Total spin is side / sin(axis); for the example above that is about 3162 rpm, the
      // hypotenuse of 1000 and 3000. With zero side spin the backspin is the total.
      double calculatedSpinRate = _ballStart.SideSpinRpm == 0 ? Math.Abs(_ballStart.BackSpinRpm) : Math.Abs(_ballStart.SideSpinRpm / Math.Sin(radians));

      // Assigning a new object raises OnStrokeData; both landing records get the same last-point
      // values, and ball speed stays in the SDK's meters per second.
      StrokeData = new StrokeData()
      {
        BallTrajectoryPoints = BallFlightData,
        LandingTotal = new LandingData()
        {
          Carry = carry,
          Side = side
        },
        LandingFlatImpact = new LandingData()
        {
          Carry = carry,
          Side = side
        },
        LaunchData = new Interfaces.Structures.LaunchData()
        {
          BallSpeed = _ballStart.BallSpeedMeterPerSec,
          BallVerticalAngle = _ballStart.ElevationDeg,
          BallHorizontalAngle = _ballStart.AzimuthDeg,
          SpinAxisVertical = calculatedSpinAxis,
          SpinAxisHorizontal = 90,
          SpinRate = calculatedSpinRate
        }
      };
    }
  }
}
