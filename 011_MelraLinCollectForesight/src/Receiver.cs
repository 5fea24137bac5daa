/*
 * Adapts a Foresight launch monitor to the ILaunchMonitorReceiver contract. Connect hooks the
 * device's connect, status and disconnect events and then opens the device. The first status
 * report, and each later one whose ball/club mode differs from the previous one, rebuilds Rx
 * pipelines over the ball, spin and (in one mode) club events. When the events for one shot number
 * line up, HandleNewData reads the altimeter, turns the raw values into StrokeData (launch values,
 * a simulated trajectory and carry/side distances) and advances TrackerState to TrackComplete.
 * Connection flags live in a DeviceUse shared by every Receiver for the same Device and locked
 * around connect, disconnect and dispose. Once those flags mark the Device closed, Connect throws
 * for it.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Globalization;
using System.Runtime.CompilerServices;

using CsvHelper;
using CsvHelper.Configuration;

using FSS;

using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.ForesightGC2;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;

using MotionCatalyst.Logging;

using Path = System.IO.Path;
using File = System.IO.File;
using SpinData = FSS.SpinData;

using TelnoRen.Utilities;
using ObservableEx = TelnoRen.Utilities.ObservableExtensions;

using UnitsNet;
using UnitsNet.Units;

using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Collect.Foresight;

public sealed class Receiver : ILaunchMonitorReceiver
{
    /// <summary>
    /// Timeout passed to the AltimeterReader that supplies temperature and pressure for each
    /// stroke's flight calculation.
    /// </summary>
    private static readonly TimeSpan AltimeterReadTimeout = TimeSpan.FromSeconds(2);

    [NotNull]
    private readonly Device _device;

    /// <summary>
    /// Connection flags shared with every other Receiver created for the same Device. The object is
    /// also the lock, so connect, disconnect and dispose on those receivers are serialized.
    /// </summary>
    private readonly DeviceUse _use;

    /// <summary>
    /// Subscriptions of the current shot pipeline; replaced on each rebuild and disposed on unhook.
    /// </summary>
    private DisposableGroup? _connectSubs;
    private bool _disposed;

    /// <summary>
    /// Status from the previous OnStatusData event, compared with the next one to decide whether
    /// the shot pipeline must be rebuilt.
    /// </summary>
    private StatusData? _lastStatus;

    private readonly AltimeterReader _altimeter;
    /// <summary>
    /// Turns one matched shot plus altimeter data into StrokeData. The public constructor uses
    /// ConvertFromForesightTypes; the internal one lets it be replaced.
    /// </summary>
    private readonly Func<BallLaunch, ClubData?, SpinData, AltimeterData, StrokeData> _convert;

    private StrokeData _strokeData;
    private TrackerState _trackerState;

    /// <summary>
    /// Picks the reason reported by Disconnected: set by Disconnect and cleared again by Connect
    /// before the device connects.
    /// </summary>
    private bool _wasDisconnectedByUser;

    /// <summary>
    /// Keyed weakly by Device, so an entry lives only as long as its Device is reachable and is
    /// shared by all receivers wrapping that Device.
    /// </summary>
    private static readonly ConditionalWeakTable<Device, DeviceUse> DeviceUses = new();
    /// <summary>
    /// True between HookDevice and UnhookDevice; it keeps Connect from subscribing twice and
    /// UnhookDevice from unhooking twice.
    /// </summary>
    private bool _isSubscribed;

    /// <summary>
    /// Reads the altimeter through the device itself and converts with ConvertFromForesightTypes.
    /// </summary>
    public Receiver(
        [NotNull]Device device,
        LaunchMonitorIdentifier identifier,
        LaunchMonitorAddress address,
        LaunchMonitorMetadata metadata)
        : this(device, identifier, address, metadata, null, ConvertFromForesightTypes)
    {

    }
    /// <summary>
    /// Lets the altimeter read and the conversion be supplied. A null readAltimeterAsync falls back
    /// to the device's GetAltimeterAsync, while a null convert throws.
    /// </summary>
    internal Receiver(
        [NotNull]Device device,
        LaunchMonitorIdentifier identifier,
        LaunchMonitorAddress address,
        LaunchMonitorMetadata metadata,
        Func<Task<AltimeterData>>? readAltimeterAsync,
        Func<BallLaunch, ClubData?, SpinData, AltimeterData, StrokeData> convert)
    {
        Identifier = identifier;
        Address = address;
        Metadata = metadata;

        _device = device ?? throw new ArgumentNullException(nameof(device));
        // Fetches the DeviceUse already stored for this Device or creates one, so a second
        // Receiver for the same device sees the flags left by the first.
        _use = DeviceUses.GetValue(_device, _ => new DeviceUse());
        if (_device == null)
        {
            throw new ArgumentNullException(nameof(_device));
        }

        _altimeter = new AltimeterReader(
            readAltimeterAsync ?? _device.GetAltimeterAsync,
            AltimeterReadTimeout,
            TimeProvider.System);
        _convert = convert ?? throw new ArgumentNullException(nameof(convert));
    }


    public event Action? OnLaunchData;

    public event Action<string>? OnRawDataReceived;

    public event Action? OnSensorStateChanged;

    public event Action? OnStrokeConditionsChanged;

    public event Action? OnStrokeData;

    public event Action? OnTrackerStateChanged;

    public LaunchMonitorAddress Address { get; }
    public LaunchMonitorMetadata? Metadata { get; }

    public void Arm()
    {
    }

    public void Disarm()
    {
    }

    public BehaviorSubject<string?> Error { get; } = new(null);

    public LaunchMonitorIdentifier Identifier { get; }

    public LaunchData? LaunchData => null;

    public SensorState? SensorState => null;

    public StrokeConditions? StrokeConditions => null;

    public StrokeData? StrokeData
    {
        get => _strokeData;
        private set
        {
            // The equality check keeps OnStrokeData from firing when an equal value is assigned
            // again; the TrackerState setter below follows the same rule.
            if (_strokeData == value)
            {
                return;
            }

            _strokeData = value;

            OnStrokeData?.Invoke();
        }
    }

    public TrackerState? TrackerState
    {
        get => _trackerState;
        private set
        {
            if (_trackerState == value)
            {
                return;
            }

            _trackerState = value;

            OnTrackerStateChanged?.Invoke();
        }
    }

    /// <summary>
    /// Our device wrapper knows the underlying device.
    /// </summary>
    public Device Device => _device!;

    /// <summary>
    /// Every value passes through Sanitize, so NaN or MaxValue readings become null, and club
    /// values and smash factor are filled only when club data is present. Speeds arrive in mph and
    /// are stored in m/s; 150 mph becomes about 67.06 m/s.
    /// </summary>
    internal static LaunchData ConvertLaunchData(BallLaunch b, ClubData? c, SpinData s)
    {
        Speed? ballSpeed = Sanitize(b.BallSpeedMPH) is { } bSp ? Speed.FromMilesPerHour(bSp) : null;

        var l = new LaunchData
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
            var clubSpeed = Sanitize(c.ClubSpeedMPH) is { } cSp ? Speed.FromMilesPerHour(cSp) : (Speed?)null;

            l.SmashFactor = CalculateSmashFactor(ballSpeed, clubSpeed);
            l.ClubSpeed = clubSpeed?.MetersPerSecond;
            l.AttackAngle = Sanitize(c.VerticalPathDeg);
            l.ClubPath = Sanitize(c.HorizontalPathDeg);
            l.FaceAngle = Sanitize(c.FaceAngleDeg);
            l.DynamicLoft = Sanitize(c.LoftDeg);
        }

        //If the data is wrong, we don't have data.
        double wrongspin = 3499.988f;
        // The float literal is widened to double the same way the float backspin was in Sanitize,
        // so exact equality can match. Both magnitudes are cleared together.
        if (l.BackspinMagnitude == wrongspin)
        {
            l.BackspinMagnitude = null;
            l.SidespinMagnitude = null;
        }

        return l;
    }

    /// <summary>
    /// Converts from the Foresight types to our types.
    /// </summary>
    public static StrokeData ConvertFromForesightTypes(BallLaunch b, ClubData? c, SpinData s, AltimeterData altimeterData)
    {
        var ld = ConvertLaunchData(b, c, s);
        var equation = new FlightEquation();
        // The flight model takes Fahrenheit and psi, so the altimeter's Celsius and millibar
        // readings are converted; 20 °C becomes 68 °F and 1013.25 mbar about 14.7 psi. Altitude
        // and wind are fixed at 0 and humidity at 0.7.
        equation.SetEnvironment(
            MetersAboveSeaLevels: 0,
            WindBearing: 0,
            AirTemperature: Temperature.FromDegreesCelsius(altimeterData.TemperatureDegC).DegreesFahrenheit,
            AirPressure: Pressure.FromMillibars(altimeterData.PressureMbar).PoundsForcePerSquareInch,
            RelativeHumidity: 0.7);

        // Copies the spin onto the caller's BallLaunch so the trajectory calculation uses it; this
        // changes that object.
        b.BackSpinRPM = s.BackSpinRPM;
        b.SideSpinRPM = s.SideSpinRPM;

        var trajectory = equation.GetTrajectorySynchronous(b, nSamples: 10000, deltaTime: 0);

        var trajectoryPoints = trajectory
            .Select(BallTrajectorySelector)
            .ToList();

        // Carry and side come from the converted trajectory points, not from the raw BallPosition
        // values.
        ForesightDataHelper.GetCarryAndSideOrDefault(trajectoryPoints, out var carryDistance, out var sideDistance);

        // The nested initializer sets ForwardDistance and SideDistance on the object that the
        // LandingFlatImpact property returns. The total landing data keeps its defaults.
        return new StrokeData(ld, null, new LandingDataFlatImpact(), new LandingDataTotal(), trajectoryPoints, null)
        {
            LandingFlatImpact =
            {
                ForwardDistance = carryDistance,
                SideDistance = sideDistance,
            },
        };
    }

    [SuppressMessage("Code Analysis", "CA1031", Justification = "Throws an appropriate exception. Will improve, but leave for now. <Pending>")]
    public void Connect()
    {
        lock (_use)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);

            if (_use.IsUp && !_device.IsConnected())
            {
                //We actually got disconnected somehow before the event came through.  Mark it closed.
                _use.IsClosed = true;
            }

            // Nothing in this class resets IsClosed. Once it is set, every later Connect for this
            // Device throws, including after a user Disconnect, because DisconnectDevice closes
            // any opened device.
            if (_use.IsClosed)
            {
                throw new ForesightDeviceClosedException(_device.Serial);
            }

            // Set before the attempt, so even a failed attempt makes a later disconnect mark the
            // device closed.
            _use.IsOpened = true;
            try
            {
                if (_isSubscribed)
                {
                    //We didn't dispose.  Unhook before resubscribing.
                    UnhookDevice(_device);
                }
                // Handlers are attached before device.Connect so events the device raises while
                // connecting reach this Receiver.
                HookDevice(_device);

                // Cleared before connecting, so any drop from now on is reported as ConnectionLost
                // until Disconnect is called.
                _wasDisconnectedByUser = false;
                if (!_device.Connect())
                {
                    throw new InvalidOperationException($"The Foresight SDK could not connect to device {_device.Serial}.");
                }

                _use.IsUp = true;
            }
            catch (Exception e)
            {
                Log.Collect.Warn(e, $"Failed to connect to device {_device.Serial}, unhooking");

                // Removes the handlers just attached so a failed Receiver stops getting device
                // events; the exception is rethrown unchanged.
                UnhookDevice(_device);
                throw;
            }
        }

    }

    private void HookDevice(Device device)
    {
        device.OnConnect += DeviceOnConnect;
        device.OnStatusData += DeviceOnStatus;
        device.OnDisconnect += DeviceOnDisconnect;

        _isSubscribed = true;
    }

    public void Disconnect()
    {
        _wasDisconnectedByUser = true;
        DisconnectDevice();
    }

    /// <summary>
    /// Marks the shared use closed if it was ever opened, clears IsUp and asks the SDK to
    /// disconnect. An InvalidOperationException from the SDK is logged and swallowed; other
    /// exceptions propagate.
    /// </summary>
    private void DisconnectDevice()
    {
        // Dispose already holds this lock when it calls here; C# locks are reentrant, so this does
        // not deadlock.
        lock (_use)
        {
            if (_use.IsOpened)
            {
                _use.IsClosed = true;
            }
            _use.IsUp = false;
            try
            {
                _device.Disconnect(nameof(DisconnectDevice));
            }
            catch (InvalidOperationException ioe)
            {
                Log.Collect.Error(ioe, $"The Foresight SDK failed to disconnect device {_device.Serial}");
            }
        }
    }

    public event Action<DisconnectReasonEnum>? Disconnected;

    private void DeviceOnConnect(object? sender, EventArgs e)
    {
        if (sender is Device d)
        {
            Log.Collect.Info($"Connected to {d.Model} {d.Serial} {d.ConnectionType}");
        }
    }
    /// <summary>
    /// A disconnect that forbids reconnecting closes the shared use. The handlers are then removed
    /// and Disconnected is raised with the reason taken from _wasDisconnectedByUser.
    /// </summary>
    private void DeviceOnDisconnect(object? sender, EventArgs e)
    {
        if (e is DisconnectDataArgs args && args.Data is { Reconnect: false })
        {
            //The Foresight system doesn't sometimes allow reconnect via code.
            //So a close means dispose. Only way to reconnect is to ... power cycle the unit?
            lock (_use)
            {
                _use.IsClosed = true;
            }
        }

        // After this unhook, later disconnect events from the device no longer reach this Receiver
        // until Connect hooks it again.
        if (sender is Device device)
        {
            UnhookDevice(device);
        }

        // This runs for every disconnect event while hooked. The reason is DisconnectByUser only when
        // Disconnect was called after the last Connect, which resets the flag.
        Disconnected?.Invoke(_wasDisconnectedByUser ? DisconnectReasonEnum.DisconnectByUser : DisconnectReasonEnum.ConnectionLost);
    }

    /// <summary>
    /// Idempotent: the first call unhooks, disconnects and disposes Error. _disposed is set in
    /// finally, so later calls return at once even if one of these steps threw.
    /// </summary>
    public void Dispose()
    {
        lock (_use)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                // Unhooking first removes DeviceOnDisconnect, so the disconnect below does not
                // raise Disconnected from this Receiver.
                UnhookDevice(_device);

                DisconnectDevice();
                Error.Dispose();
            }
            finally
            {
                _disposed = true;
            }
        }
    }

    /// <summary>
    /// The Foresight reports every status change, but there are only two
    /// situations that require the per-shot event subscriptions to be
    /// rebuilt: the device's ball/club mode changes, or we have no status
    /// yet to compare against (first status). In every other case (e.g. a
    /// handedness change alone) the existing handlers already read the
    /// up-to-date values off the device, so a rebuild would only risk
    /// losing a shot that is already in flight.
    /// </summary>
    internal static bool NeedsShotPipelineRebuild(StatusData? last, StatusData next) =>
        last is null || next.BallClubMode != last.BallClubMode;

    private void DeviceOnStatus(object? sender, StatusDataArgs e)
    {
        var last = _lastStatus;
        if (NeedsShotPipelineRebuild(last, e.Data))
        {
            Log.Collect.Info($"Device({_device.Serial}) status changed: \nHandedness:{e.Data.Handedness}\nBallClubMode:{e.Data.BallClubMode}");
            HookDeviceEvents(_device, e.Data);
        }
        else if (e.Data.Handedness != last!.Handedness)
        {
            Log.Collect.Trace($"Device({_device.Serial}) handedness changed to {e.Data.Handedness}, shot handlers kept");
        }
        else
        {
            Log.Collect.Trace($"Device({_device.Serial}) status (not) changed: \nHandedness:{e.Data.Handedness}\nBallClubMode:{e.Data.BallClubMode}");
        }

        // Stored after the comparison, so the next status is compared with this one.
        _lastStatus = e.Data;
    }


    /// <summary>
    /// Runs once per matched shot. StrokeData is published before TrackComplete is set, so handlers
    /// of the tracker change can already read the new StrokeData.
    /// </summary>
    internal void HandleNewData(BallLaunch b, ClubData? c, SpinData s)
    {
        // Temperature and pressure are read when the events are matched, not when the ball was
        // launched.
        var altimeterData = _altimeter.Read();
        Log.Model.Info("New data received:" +
                       $"\n\nBall data: {b}" +
                       $"\n\nClub Data {c}" +
                       $"\n\nSpin Data {s}" +
                       $"\n\nAltimeter data {altimeterData}");

        StrokeData = _convert(b, c, s, altimeterData);

        TrackerState = new TrackerState("TrackComplete");
    }

    private void HookDeviceEvents(Device device,
        StatusData statusData)
    {

        var ballEvents = Observable.FromEventPattern<BallLaunchArgs>(h => device.OnBallLaunch += h, h => device.OnBallLaunch -= h)
               .Publish()
               .RefCount(); //multicast so both observables are contained in one subscription.

        var spinEvents = Observable.FromEventPattern<SpinDataArgs>(h => device.OnSpinData += h, h => device.OnSpinData -= h)
                .Publish()
                .RefCount(); //multicast so both observables are contained in one subscription.


        // The previous pipeline is disposed first, so after a mode change only one set of shot
        // handlers is active on this Receiver.
        _connectSubs?.Dispose();
        _connectSubs = new DisposableGroup(new IDisposable[]
        {
            ballEvents.Subscribe(v =>
                {
                    Log.Collect.Info($"OnBallLaunch received {v.EventArgs.Data.ShotNumber}");
                    // Two assignments in a row: each ball launch lets OnTrackerStateChanged
                    // listeners see ClubDetected and then Tracking, as long as each value differs
                    // from the current one.
                    TrackerState = new TrackerState("ClubDetected");
                    TrackerState = new TrackerState("Tracking");
                }),
            spinEvents.Subscribe(h =>
            {
                Log.Collect.Info($"OnSpinData received {h.EventArgs.Data.ShotNumber}");
            })
        });
        // Only ballOnly and ballAndClub produce stroke data; any other mode keeps just the logging
        // subscriptions.
        switch (statusData.BallClubMode)
        {
            //Ball+Spin mode
            case StatusData.ClubMode.ballOnly:
                Log.Collect.Info($"BallClubMode={statusData.BallClubMode}, subscribing to ball+spin event (not club)");

                // CombineLatest emits on every event once both sources have emitted, pairing it
                // with the latest value from the other stream. The Where passes only equal shot
                // numbers: ball 5 with latest spin 4 is dropped, then spin 5 arrives and pairs
                // with ball 5.
                _connectSubs.Add(Observable.CombineLatest(ballEvents, spinEvents, (b, s) => new { ball = b, spin = s })
                    .Where(v => v.ball.EventArgs.Data.ShotNumber == v.spin.EventArgs.Data.ShotNumber)
                                .SubCatchLog(v =>
                                    HandleNewData(v.ball.EventArgs.Data, null, v.spin.EventArgs.Data))
                );

                break;

            case StatusData.ClubMode.ballAndClub:
                Log.Collect.Info($"BallClubMode={statusData.BallClubMode}, subscribing to ball+club+spin events");
                // Club events are subscribed only in this mode, and one device subscription is
                // shared by the logger and the combined stream.
                var clubEvents = Observable.FromEventPattern<ClubDataArgs>(h => device.OnClubData += h, h => device.OnClubData -= h)
                        .Publish()
                        .RefCount(); //multicast so both observables are contained in one subscription.

                _connectSubs.Add(clubEvents.Subscribe(h =>
                {
                    Log.Collect.Info($"OnClubData received {h.EventArgs.Data.ShotNumber}");
                }));
                // Same matching as in ball-only mode, across three streams: all three shot numbers
                // must be equal before HandleNewData runs.
                _connectSubs.Add(Observable.CombineLatest(ballEvents, clubEvents, spinEvents,
                    (b, c, s) => new { ball = b, club = c, spin = s })
                    .Where(v => v.ball.EventArgs.Data.ShotNumber == v.club.EventArgs.Data.ShotNumber && v.club.EventArgs.Data.ShotNumber == v.spin.EventArgs.Data.ShotNumber)
                    .SubCatchLog(v => HandleNewData(v.ball.EventArgs.Data, v.club.EventArgs.Data, v.spin.EventArgs.Data))
                );

                break;
        }
    }

    private void UnhookDevice([NotNull] Device device)
    {
        ArgumentNullException.ThrowIfNull(device);


        //We sometimes like to null out the device, but have the state not be able to keep up immediately.
        //To avoid null reference exceptions, we do not null out the device, but do not allow resubscribe until
        //said subscribe is true.
        if (!_isSubscribed)
        {
            Log.Collect.Trace($"Not unhooking {device.Model}. We're not subscribed \n{device.Serial} {device.ConnectionType}");
            return;
        }
        // With every subscriber in the group disposed, RefCount drops the shared ball, spin and
        // club handlers from the device.
        _connectSubs?.Dispose();
        device.OnConnect -= DeviceOnConnect;
        device.OnDisconnect -= DeviceOnDisconnect;
        device.OnStatusData -= DeviceOnStatus;

        _isSubscribed = false;
        // Cleared so that the first status after the next Connect counts as new and rebuilds the
        // pipeline.
        _lastStatus = null;

        Log.Collect.Info($"Disconnected from {device.Model} {device.Serial} {device.ConnectionType}");
    }

    /// <summary>
    /// Maps one simulated position to a trajectory point: Z is height, Y is forward depth and X is
    /// lateral, all in meters. A NaN or MaxValue coordinate becomes 0.
    /// </summary>
    private static BallTrajectoryPoint BallTrajectorySelector(BallPosition ballPosition)
    {
        LengthUnit units = LengthUnit.Meter;

        var heightInMeters = UnitsNet.Length.From(Sanitize(ballPosition.Z_meters) ?? 0, units).Meters;
        var depthInMeters = UnitsNet.Length.From(Sanitize(ballPosition.Y_meters) ?? 0, units).Meters;
        var lateralInMeters = UnitsNet.Length.From(Sanitize(ballPosition.X_meters) ?? 0, units).Meters;

        return new BallTrajectoryPoint(
            ballPosition.Time_seconds,
            heightInMeters,
            depthInMeters,
            lateralInMeters);
    }

    /// <summary>
    /// Ball speed over club speed, clamped to the range 0..100.
    /// Returns null when either speed is missing or the club speed is not positive.
    /// </summary>
    private static double? CalculateSmashFactor(Speed? ballSpeed, Speed? clubSpeed)
    {
        if (ballSpeed.HasValue && clubSpeed.HasValue)
        {
            if (clubSpeed.Value.MetersPerSecond > 0)
            {
                // 150 mph ball speed over 100 mph club speed gives 1.5. Both speeds are compared
                // in m/s, which leaves the ratio unchanged.
                return (ballSpeed.Value.MetersPerSecond / clubSpeed.Value.MetersPerSecond).Clamp(0, 100);
            }
        }
        return null;
    }

    /// <summary>
    /// Tilt of the spin axis in degrees from atan2(side, back). 500 rpm side with 3000 rpm back
    /// gives about 9.46 degrees, and the sign follows the sidespin.
    /// </summary>
    private static double CalculateSpinAxisVertical(SpinData s)
    {
        return MathUtils.ToDegrees(Math.Atan2(s.SideSpinRPM, s.BackSpinRPM));
    }

    private static double CalculateTotalSpinRate(SpinData s)
    {
        // With the numbers above, sqrt(500² + 3000²) is about 3041 rpm. When sidespin is 0 the
        // result equals the backspin.
        return Math.Sqrt((double)s.SideSpinRPM * s.SideSpinRPM + (double)s.BackSpinRPM * s.BackSpinRPM);
    }


    /// <summary>
    /// Calls to this method are kept only when DEBUG is defined. It writes the positions as a
    /// tab-separated file in the user's Documents folder, replacing any existing file of that name.
    /// </summary>
    [Conditional("DEBUG")]
    private static void Export(BallPosition[] ballData)
    {
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "MC-DEBUG-RawGcQuadTrajectory.tsv");

        using var writer = new StringWriter();
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = "\t",
            HasHeaderRecord = true
        };

        //This makes excel parse the delimiter manually; otherwise, the \t get put in the columns
        writer.WriteLine("sep=" + config.Delimiter);

        using (var csv = new CsvWriter(writer, config))
        {
            csv.Context.RegisterClassMap<BallPositionClassMap>();
            csv.WriteRecords(ballData);
        }

        File.WriteAllText(path, writer.ToString(), System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Treats float.MaxValue and NaN as missing and widens other values to double. 12.5f becomes
    /// 12.5 and NaN becomes null; infinities pass through.
    /// </summary>
    private static double? Sanitize(float val)
    {
        if (val == float.MaxValue || float.IsNaN(val))
        {
            return null;
        }
        return val;
    }

    /// <summary>
    /// Double overload with the same rules, used for computed values such as total spin and spin
    /// axis.
    /// </summary>
    private static double? Sanitize(double val)
    {
        if (val == double.MaxValue || double.IsNaN(val))
        {
            return null;
        }
        return val;
    }

    /// <summary>
    /// Sets the debug export columns in order: time, position, velocity, spin.
    /// </summary>
    private sealed class BallPositionClassMap : ClassMap<BallPosition>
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


    /// <summary>
    /// Tracks the device use.
    /// </summary>
    private sealed class DeviceUse
    {
        /// <summary>
        /// Set at the start of every Connect attempt; once true, DisconnectDevice marks the device
        /// closed.
        /// </summary>
        public bool IsOpened { get; set; }
        /// <summary>
        /// True only after the SDK reports a successful connect. Connect checks it against
        /// IsConnected to catch a drop whose event has not arrived yet.
        /// </summary>
        public bool IsUp { get; set; }
        /// <summary>
        /// Set on a disconnect of an opened device, on a disconnect event that forbids
        /// reconnecting, or on a drop detected in Connect. Nothing here clears it.
        /// </summary>
        public bool IsClosed { get; set; }
    }
}
