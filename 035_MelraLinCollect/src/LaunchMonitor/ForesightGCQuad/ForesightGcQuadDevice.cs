/*
 * Wraps a native launch-monitor SDK device and turns its shot events into StrokeData.
 * TryConnectAsync initializes the SDK once under a lock and connects the first device it finds.
 * ConnectDevice attaches connect, disconnect and status handlers before calling Connect. On
 * connect, or when handedness or ball/club mode changes, HookDeviceEvents rebuilds Rx
 * subscriptions that pair ball, spin and, in club mode, club events sharing a shot number. Each
 * matched set flows through HandleNewData into ConvertFromForesightTypes, which derives spin axis,
 * total spin, smash factor and a simulated trajectory whose landing gives carry and side.
 * _connectSubs owns the live subscriptions and is disposed on every rehook or unhook.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.LaunchMonitor.Foresight;
using MelraLin.Utils.Extensions.DoubleExtensions;
using MelraLin.Utils.Math;
using MelraLin.Win32;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using UnitsNet;
using SS = FSS;
using NativeLibLoader = MelraLin.Win32.NativeLibLoader;

namespace MelraLin.Collect.LaunchMonitor.ForesightGCQuad
{
    public class ForesightGcQuadDevice : ILaunchMonitorDevice
    {
        public event Action<bool> ConnectedChanged;
        public event Action OnClientClosed;
        public event Action OnLaunchData;
        public event Action<string> OnRawDataReceived;
        public event Action OnSensorStateChanged;
        public event Action OnStrokeConditionsChanged;
        public event Action OnStrokeData;
        public event Action OnTrackerStateChanged;

        private readonly SS.DeviceAPI _api = new SS.DeviceAPI();
        private CompositeDisposable _connectSubs;
        private SS.Device _device;
        /// <summary>
        /// Starts as null, and null means no current error; as a BehaviorSubject it replays the
        /// latest message to late subscribers.
        /// </summary>
        private readonly BehaviorSubject<string> _error = new BehaviorSubject<string>(null);
        private bool _initialized;
        private readonly object _syncRoot = new object();
        private readonly bool _enableSdkLogging;
        private StrokeData _strokeData;
        private TrackerState _trackerState;

        public ForesightGcQuadDevice(LaunchMonitorSettings launchMonitorSettings)
        {
            _enableSdkLogging = launchMonitorSettings.ForesightGCQuadEnableSDKLogging;
        }

        public BehaviorSubject<string> Error
        {
            get { return _error; }
        }

        public bool IsDeviceConnected { get; private set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Always null; launch values reach callers only inside StrokeData.LaunchData.
        /// </summary>
        public LaunchData LaunchData { get { return null; } }

        public LaunchMonitorType LaunchMonitorType
        {
            get { return LaunchMonitorType.ForesightGCQuad; }
        }

        public SensorState SensorState { get { return null; } }

        public StrokeConditions StrokeConditions { get { return null; } }

        public StrokeData StrokeData
        {
            get { return _strokeData; }
            private set
            {
                // Comparison uses ==, so assigning the same instance again does not raise
                // OnStrokeData.
                if (_strokeData == value)
                {
                    return;
                }
                _strokeData = value;
                if (OnStrokeData != null)
                {
                    OnStrokeData();
                }
            }
        }

        public TrackerState TrackerState
        {
            get { return _trackerState; }
            private set
            {
                // Same rule as StrokeData: OnTrackerStateChanged fires only when the new value
                // differs by ==, and each new TrackerState instance counts as different.
                if (_trackerState == value)
                {
                    return;
                }
                _trackerState = value;
                if (OnTrackerStateChanged != null)
                {
                    OnTrackerStateChanged();
                }
            }
        }

        /// <summary>
        /// Snapshot of the last status seen, used by DeviceOnStatus to tell whether handedness or
        /// mode changed.
        /// </summary>
        private SS.StatusData _lastStatus;

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // IsDisposed is set in finally, so if shutdown or disconnect throws, a later Dispose
            // call still returns early instead of retrying.
            try
            {
                _api.Shutdown();
                _device?.Disconnect();
                _error.Dispose();
            }
            finally
            {
                IsDisposed = true;
            }
        }

        /// <summary>
        /// The body has no await, so it runs synchronously on the caller's thread and holds
        /// _syncRoot through initialization and device discovery.
        /// </summary>
        public async Task TryConnectAsync()
        {
            if (NativeLibLoader.Is64 == false) return;
            lock (_syncRoot)
            {
                if (IsDeviceConnected)
                {
                    return;
                }
                // If InitializeInternal returns false, _initialized stays false so the next call
                // retries, but this call still goes on to query devices and clears _error.
                if (!_initialized)
                {
                    try
                    {
                        if (InitializeInternal() == false)
                        {
                            Log.Collect.Warn("Failed to initialize");
                        }
                        else
                        {
                            _initialized = true;
                        }
                        if (_enableSdkLogging)
                        {
                            Log.Collect.Info("Enabling DeviceAPI logging");
                            SS.DeviceAPI.LoggingEnabled = true;
                        }
                        _error.OnNext(null);
                    }
                    catch (Exception exception) when (exception.Message.Contains("Failed to validate SDK"))
                    {
                        Log.Collect.Info(exception, "Failed to validate SDK, may not be connected to internet");
                        _error.OnNext("Could not initialize GCQuad SDK, make sure you are connected to the internet");
                        return;
                    }
                }
                Log.Collect.Debug("Calling _api.GetDevicesBlock()");
                var devices = _api.GetDevicesBlock();
                // Only the first device is used; ConnectDevice is skipped when it compares equal
                // to the already connected _device.
                if (devices.Any())
                {
                    var device = devices.First();
                    if (_device != device)
                    {
                        Log.Collect.Info($"Found device, attempting to connect: {device.Serial}\n{device}");
                        ConnectDevice(device);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the native DLL before either API is touched. Both the device API and the
        /// flight-equation API are initialized, but only the device API's result is returned.
        /// </summary>
        public static bool InitializeInternal()
        {
            NativeLibLoader.LoadFromStandardPath(@"ForesightQuad\ForesightSportsx64.dll", "dependencies");
            var retVal = SS.DeviceAPI.Initialize("FORESIGHT-SDK-LICENSE-KEY");
            SS.FlightEquationAPI.Initialize("FORESIGHT-SDK-LICENSE-KEY");
            return retVal;
        }

        /// <summary>
        /// Both speeds are converted to m/s, so the ratio is unit-free: ball 150 mph over club 100
        /// mph gives 1.5. Returns null when either speed is missing or club speed is not positive,
        /// which avoids a division by zero. The result is clamped between 0 and 100.
        /// </summary>
        private static double? CalculateSmashFactor(Speed? ballSpeed, Speed? clubSpeed)
        {
            if (ballSpeed != null && clubSpeed != null)
            {
                if (clubSpeed.Value.MetersPerSecond > 0)
                {
                    return (ballSpeed.Value.MetersPerSecond / clubSpeed.Value.MetersPerSecond).Clamp(0, 100);
                }
            }
            return null;
        }

        /// <summary>
        /// Tilt of the spin axis in degrees, from atan2(side, back): side 1000 and back 1000 give
        /// 45°, and zero side spin gives 0°.
        /// </summary>
        private static double CalculateSpinAxisVertical(SS.SpinData s)
        {
            //SpinData includes three components:
            //   BackSpinRPM: With a right-handed golfer, this will generally be positive, 
            //                and may range from 2000 to 15000
            //   SideSpinRPM: This is the sidespin component of the ball, and will usually be
            //                between -5000 and 5000 RPM. A positive number means forehand 
            //                spin - there is more topspin on the left side of the ball than
            //                there is on the right side
            //   PowerValue:  This is a unitless number that represents the effect of
            //                impact location on a shot.
            //                A number less than 100 means that the impact was closer to the heel 
            //                than the toe. A number greater than 100 means that the impact was 
            //                closer to the toe than the heel. A number close to 100 means the 
            //                impact was in the direct center of the face.
            // What we don't have now is a total spinrate, since that it not represented in the ForeSight
            // device's output about the ball.
            var spinAxisVertical = MathUtils.ToDegrees(Math.Atan2(s.SideSpinRPM, s.BackSpinRPM));
            return spinAxisVertical;
        }

        /// <summary>
        /// sin(atan2(side, back)) equals side divided by the hypotenuse, so side over that sine is
        /// the magnitude of the spin vector: back 3000 and side 4000 give 5000 rpm. The side == 0
        /// branch avoids 0/0 and yields the absolute back spin.
        /// </summary>
        private static double CalculateTotalSpinRate(SS.SpinData s)
        {
            var spinAxisVertical = MathUtils.ToDegrees(Math.Atan2(s.SideSpinRPM, s.BackSpinRPM));
            var spinAxisVerticalRadians = MathUtils.ToRadians(spinAxisVertical);
            var totalSpinRate = s.SideSpinRPM == 0
                ? Math.Abs(s.BackSpinRPM)
                : Math.Abs(s.SideSpinRPM / Math.Sin(spinAxisVerticalRadians));
            return totalSpinRate;
        }

        private void ConnectDevice(SS.Device device)
        {
            // Any previous device is disconnected first, so at most one device feeds this
            // instance.
            _device?.Disconnect();
            // Handlers are attached before Connect, so an OnConnect raised during Connect reaches
            // DeviceOnConnect. On failure they are detached again.
            HookDevice(device);
            try
            {
                device.Connect();
                IsDeviceConnected = true;
                // _device is assigned only after Connect succeeds. ConnectedChanged is raised on
                // both success and failure with the resulting flag.
                _device = device;
            }
            catch (Exception e)
            {
                Log.Collect.Warn(e, $"Failed to connect to device {device.Serial}, unhooking");
                UnhookDevice(device);
                IsDeviceConnected = false;
            }
            if (ConnectedChanged != null)
            {
                ConnectedChanged(IsDeviceConnected);
            }
        }

        private void DeviceOnConnect(object sender, EventArgs e)
        {
            Log.Collect.Debug("Event triggered by the Foresight SDK");
            var device = sender as SS.Device;
            if (device != null)
            {
                Log.Collect.Info($"Connected to {device.Serial}, hooking events");
                // Data subscriptions are built from the device's current status, which decides
                // whether club events are included.
                HookDeviceEvents(device, device.GetStatus());
            }
        }

        private void DeviceOnDisconnect(object sender, EventArgs e)
        {
            Log.Collect.Debug("Event triggered by the Foresight SDK");
            // Unhooking and clearing the connected flag run under _syncRoot so they do not
            // interleave with TryConnectAsync. The event is raised outside the lock.
            lock (_syncRoot)
            {
                var device = sender as SS.Device;
                if (device != null)
                {
                    Log.Collect.Debug($"Disconnected from {device.Serial}, unhooking events");
                    UnhookDevice(device);
                }
                IsDeviceConnected = false;
            }
            if (ConnectedChanged != null)
            {
                ConnectedChanged(IsDeviceConnected);
            }
        }

        private void HandleNewData(SS.BallLaunch b, SS.ClubData c, SS.SpinData s)
        {
            // The altimeter reading supplies the temperature and pressure for the trajectory
            // simulation.
            var altimeter = _device.GetAltimeter();
            Log.Model.Info(($"New data received:\n\nBall data: {b}\n\nClub Data {c}\n\nSpin Data {s}\n\nAltimeter data {altimeter}"));
            // StrokeData is set before TrackerState, so handlers of the "TrackComplete" state can
            // already read the new shot.
            StrokeData = ConvertFromForesightTypes(b, c, s, altimeter);
            TrackerState = new TrackerState("TrackComplete");
        }

        static double? Sanitize(float val) => val == float.MaxValue ? (double?)null : val; // float.MaxValue is a sentinel value that denotes an invalid value
        static double? Sanitize(double val) => val == double.MaxValue ? (double?)null : val; // double.MaxValue is a sentinel value that denotes an invalid value

        /// <summary>
        /// Turns one matched ball/club/spin set into StrokeData. Sentinel values become null,
        /// speeds are converted from mph to m/s (100 mph ≈ 44.7 m/s), and angles pass through
        /// unchanged. Club fields stay unset when c is null, as in ball-only mode.
        /// </summary>
        public static StrokeData ConvertFromForesightTypes(SS.BallLaunch b, SS.ClubData c, SS.SpinData s, SS.AltimeterData altimeterData)
        {
            var speed = Sanitize(b.BallSpeedMPH);
            Speed? ballSpeed = speed == null ? (Speed?)null : Speed.FromMilesPerHour(speed.Value);
            var launchData = new LaunchData
            {
                SpinAxisHorizontal = 90,
                SpinAxisVertical = Sanitize(CalculateSpinAxisVertical(s)),
                BallSpeed = ballSpeed?.MetersPerSecond,
                BallVerticalAngle = Sanitize(b.LaunchAngleDeg),
                BallHorizontalAngle = Sanitize(b.AzimuthDeg),
                SpinRate = Sanitize(CalculateTotalSpinRate(s)),
                BackspinMagnitude = Sanitize(s.BackSpinRPM),
                SidespinMagnitude = Sanitize(s.SideSpinRPM),
            };
            if (c != null)
            {
                var cs = Sanitize(c.ClubSpeedMPH);
                Speed? clubSpeed = cs == null ? (Speed?)null : Speed.FromMilesPerHour(cs.Value);
                launchData.SmashFactor = CalculateSmashFactor(ballSpeed, clubSpeed);
                launchData.ClubSpeed = clubSpeed?.MetersPerSecond;
                launchData.AttackAngle = Sanitize(c.VerticalPathDeg);
                launchData.ClubPath = Sanitize(c.HorizontalPathDeg);
                launchData.FaceAngle = Sanitize(c.FaceAngleDeg);
                launchData.DynamicLoft = Sanitize(c.LoftDeg);
            }
            if (launchData.BackspinMagnitude == 3499.988f)
            {
                launchData.BackspinMagnitude = null; // no data/timeout/etc.
                launchData.SidespinMagnitude = null;
            }
            var flightEquation = new SS.FlightEquation();
            // Temperature is converted from Celsius to Fahrenheit and pressure from millibars to
            // psi: 20 °C becomes 68 °F and 1013.25 mbar about 14.7 psi.
            flightEquation.SetEnvironment(
                0, 0,
                Temperature.FromDegreesCelsius(altimeterData.TemperatureDegC).DegreesFahrenheit,
                Pressure.FromMillibars(altimeterData.PressureMbar).PoundsForcePerSquareInch, 0.7);
            
            // The GCQuad's and the SDK's conventions conflict

            //    https://kb.foresightsports.com/hc/en-us/articles/9508135999892-GCquad-SportsVision-Data-Specs#h_01GJSFNMY1K3PXVQJNQG0GZKV7

            // means `b.BackSpinRPM *= -1; b.SideSpinRPM *= -1;` but the below seems to produce trajectories
            // that much more closely resemble the FSPackage's.

            // One workaround would appear to be to expose a GetFlightSynchronous overload
            // that takes a Spin and Spin axis. But this works, so...
            b.BackSpinRPM = s.BackSpinRPM;
            b.SideSpinRPM = s.SideSpinRPM;

            // Each simulated position is read as yards and converted to meters (1 yard = 0.9144
            // m), then passed to BallTrajectoryPoint in z, y, x order.
            var ballTrajectory = flightEquation
                .GetTrajectorySynchronous(b)
                .Select(ballPosition =>
                {
                    const UnitsNet.Units.LengthUnit unit = UnitsNet.Units.LengthUnit.Yard;
                    var z = Length.From(ballPosition.Z_meters, unit).Meters; // Foresight uses yards for ball position
                    var y = Length.From(ballPosition.Y_meters, unit).Meters; // We understand yards to be disallowed by US-NIST definitions
                    var x = Length.From(ballPosition.X_meters, unit).Meters; // Everything else assumes meters
                    return new BallTrajectoryPoint(ballPosition.Time_seconds, z, y, x);
                }).ToList();

            double carry, side;
            ForesightDataHelper.GetCarryAndSideOrDefault(ballTrajectory, out carry, out side);
            // The landing objects are created empty; the nested object initializer then sets carry
            // and side on the LandingFlatImpact instance the constructor stored.
            return new StrokeData(launchData, null, new LandingDataFlatImpact(), new LandingDataTotal(), ballTrajectory, null)
            {
                LandingFlatImpact = { ForwardDistance = carry, SideDistance = side }
            };
        }

        /// <summary>
        /// With Conditional("DEBUG"), calls to Export are dropped from builds without the DEBUG
        /// symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void Export(SS.BallPosition[] ballData)
        {
            var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MC-DEBUG-RawGcQuadTrajectory.tsv");
            using (var writer = new StringWriter())
            {
                var configuration = new CsvConfiguration(CultureInfo.InvariantCulture);
                configuration.Delimiter = "\t";
                configuration.RegisterClassMap<BallPositionClassMap>();
                configuration.HasHeaderRecord = true;
                configuration.CultureInfo = CultureInfo.InvariantCulture;
                // The "sep=" line goes ahead of the header record, so the written file starts with
                // it. The file in the Personal folder is overwritten on each export.
                writer.WriteLine($"sep={configuration.Delimiter}");
                using (var csv = new CsvWriter(writer, configuration))
                {
                    csv.WriteRecords(ballData);
                }
                File.WriteAllText(fileName, writer.ToString(), Encoding.UTF8);
            }
        }

        private void HookDevice(SS.Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            Log.Collect.Debug($"Hooking up to {device.Serial}");
            // The initial status is captured here so the first DeviceOnStatus call has something
            // to compare against.
            _lastStatus = device.GetStatus();
            device.OnStatusData += DeviceOnStatus;
            device.OnConnect += DeviceOnConnect;
            device.OnDisconnect += DeviceOnDisconnect;
            Log.Collect.Debug($"Done hooking up to {device.Serial}");
        }

        private void DeviceOnStatus(object sender, SS.StatusDataArgs e)
        {
            // When _lastStatus is null, the lifted comparison is true, and the || short-circuits
            // before _lastStatus.BallClubMode could be dereferenced.
            var handedChanged = e.Data.Handedness != _lastStatus?.Handedness;
            if (handedChanged || e.Data.BallClubMode != _lastStatus.BallClubMode)
            {
                Log.Collect.Info($"Device({_device?.Serial}) status changed: \nHandedness:{e.Data.Handedness}\nBallClubMode:{e.Data.BallClubMode}");
                if (_device != null)
                {
                    // Subscriptions are rebuilt only when handedness or mode changed. _lastStatus
                    // is updated on every status event either way.
                    HookDeviceEvents(_device, e.Data);
                }
            }
            else
            {
                Log.Collect.Info($"Device({_device?.Serial}) status (not) changed: \nHandedness:{e.Data.Handedness}\nBallClubMode:{e.Data.BallClubMode}");
            }
            _lastStatus = e.Data;
        }

        private void HookDeviceEvents(SS.Device device, SS.StatusData statusData)
        {
            // Publish().RefCount() shares one SDK handler between the logging subscription and the
            // combining subscription. The handler is detached once every subscription is disposed.
            var ballFeed = Observable.FromEventPattern<SS.BallLaunchArgs>(h => device.OnBallLaunch += h, 
                h => device.OnBallLaunch -= h).Publish().RefCount();
            var spinFeed = Observable.FromEventPattern<SS.SpinDataArgs>(h => device.OnSpinData += h,
                h => device.OnSpinData -= h).Publish().RefCount();
            // Old subscriptions are disposed before new ones are built, so a rehook never leaves
            // two pipelines calling HandleNewData.
            _connectSubs?.Dispose();
            _connectSubs = new CompositeDisposable
            {
                ballFeed.Subscribe(v =>
                {
                    Log.Collect.Info($"OnBallLaunch received {v.EventArgs.Data.ShotNumber}");
                    // Both states are set back to back so listeners see a ClubDetected→Tracking
                    // sequence before HandleNewData reports TrackComplete. This subscription was
                    // made before the combined one, so it is notified first for the same ball
                    // event.
                    TrackerState = new TrackerState { StateString = "ClubDetected" }; // what this expects is that the process is currently: ClubDetect->Tracking->ClubImpact
                    TrackerState = new TrackerState { StateString = "Tracking" };     // make it so the above is true
                }),
                spinFeed.Subscribe(h => Log.Collect.Info($"OnSpinData received {h.EventArgs.Data.ShotNumber}")),
            };

            switch (statusData.BallClubMode)
            {
                case SS.StatusData.ClubMode.BallOnly:
                    // combine ball+spin event
                    Log.Collect.Info($"BallClubMode={statusData.BallClubMode}, subscribing to ball+spin event (not club)");
                    _connectSubs.Add(
                        ballFeed.CombineLatest(spinFeed, (b, s) => new { ball = b, spin = s })
                            .Where(v => v.ball.EventArgs.Data.ShotNumber == v.spin.EventArgs.Data.ShotNumber)
                            .SubCatchLog(v => HandleNewData(v.ball.EventArgs.Data, null, v.spin.EventArgs.Data), "HookDeviceEvents")
                    );
                    break;
                case SS.StatusData.ClubMode.Club:
                    // combine ball+club+spin event
                    Log.Collect.Info($"BallClubMode={statusData.BallClubMode}, subscribing to ball+club+spin events");
                    // Club events are subscribed only in Club mode, so ball-only shots never wait
                    // for club data.
                    var clubFeed = Observable.FromEventPattern<SS.ClubDataArgs>(h => device.OnClubData += h,
                        h => device.OnClubData -= h).Publish().RefCount();
                    _connectSubs.Add(clubFeed.Subscribe(h => Log.Collect.Info($"OnClubData received {h.EventArgs.Data.ShotNumber}")));
                    _connectSubs.Add(
                        ballFeed.CombineLatest(clubFeed, spinFeed, (b, c, s) => new { ball = b, club = c, spin = s })
                            .Where(v =>
                                v.ball.EventArgs.Data.ShotNumber == v.club.EventArgs.Data.ShotNumber &&   
                                v.club.EventArgs.Data.ShotNumber == v.spin.EventArgs.Data.ShotNumber)
                            .SubCatchLog(v => HandleNewData(v.ball.EventArgs.Data, v.club.EventArgs.Data, v.spin.EventArgs.Data), "HookDeviceEvents")
                    );
                    break;
                // Any other mode throws, and the exception surfaces in DeviceOnConnect or
                // DeviceOnStatus, whichever called this method.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UnhookDevice(SS.Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            Log.Collect.Debug($"Unhooking from {device.Serial}");
            // Disposing the subscriptions also detaches the shared ball, spin and club handlers
            // through RefCount, before the three direct handlers are removed.
            _connectSubs?.Dispose();
            device.OnConnect -= DeviceOnConnect;
            device.OnDisconnect -= DeviceOnDisconnect;
            device.OnStatusData -= DeviceOnStatus;
            Log.Collect.Debug($"Done unhooking from {device.Serial}");
        }
        
        /// <summary>
        /// Fixes the column order of the debug TSV written by Export.
        /// </summary>
        sealed class BallPositionClassMap : ClassMap<SS.BallPosition>
        {
            public BallPositionClassMap()
            {
                Map(m => m.Time_seconds);
                Map(m => m.X_meters);
                Map(m => m.Y_meters);
                Map(m => m.Z_meters);
                Map(m => m.Vx_mps);
                Map(m => m.Vy_mps);
                Map(m => m.Vz_mps);
                Map(m => m.Spin_revminute);
            }
        }
    }
}
