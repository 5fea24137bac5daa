/*
 * Presents a Foresight simulator as a launch monitor device by combining three per-shot inputs:
 * shot data and spin data from a pipe listener, and optionally a LastShot.CSV record written by
 * the simulator. Each input is stored as the latest value and tagged with a ShotID. Whenever one
 * arrives, SendTrackCompleteIfAllRequiredDataIsAvailable compares those IDs and, once they line
 * up, SendTrackComplete builds StrokeData and sets TrackerState to TrackComplete. A one-shot
 * timeout timer forces completion if pieces never arrive, and process start/end watchers drive
 * Connect and Disconnect. _syncRoot guards the shared latest-data fields, and _syncReadLastShotCsv
 * serialises CSV reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Foresight;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32;
using TelnoRen.Services.Logging;
using Timer = System.Timers.Timer;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sim
{
    public class ForesightClientSim : ILaunchMonitorDevice
    {
        /// <summary>
        /// One parsed LastShot.CSV record. ShotID is what readiness checks compare against the pipe
        /// shot data, and the nullable club fields stay null when no value is supplied.
        /// </summary>
        public struct SimulatorShotFileData
        {
            public SimulatorShotFileData(int shotID, double azimuth, double backSpin, double ballSpeed, double carry,
                double clubHeadSpeed, double descentAngle, double launchAngle, double offline, double peakheight,
                double sideSpin, double totalSpin, double totaldistance, double? verticalPath, double? horizontalPath,
                double? faceToPath, double? faceToTarget, double? lie, double? loft, double? horizontalImpact,
                double? verticalImpact)
            {
                ShotID = shotID;
                Azimuth = azimuth;
                BackSpin = backSpin;
                BallSpeed = ballSpeed;
                Carry = carry;
                ClubHeadSpeed = clubHeadSpeed;
                DescentAngle = descentAngle;
                LaunchAngle = launchAngle;
                Offline = offline;
                Peakheight = peakheight;
                SideSpin = sideSpin;
                TotalSpin = totalSpin;
                Totaldistance = totaldistance;
                VerticalPath = verticalPath;
                HorizontalPath = horizontalPath;
                FaceToTarget = faceToTarget;
                Lie = lie;
                Loft = loft;
                HorizontalImpact = horizontalImpact;
                VerticalImpact = verticalImpact;
                FaceToPath = faceToPath;
            }

            /// <summary>
            /// Assigning a default instance first zeroes every double and nulls every nullable, so
            /// only ShotID carries a value. This is how the -1 placeholder record is built.
            /// </summary>
            public SimulatorShotFileData(int shotID)
            {
                this = new SimulatorShotFileData();
                ShotID = shotID;
            }

            public readonly int ShotID;
            public double Azimuth;
            public double BackSpin;
            public double BallSpeed;
            public double Carry;
            public double ClubHeadSpeed;
            public double DescentAngle;
            public double LaunchAngle;
            public double Offline;
            public double Peakheight;
            public double SideSpin;
            public double TotalSpin;
            public double Totaldistance;
            public double? VerticalImpact;
            public double? HorizontalImpact;
            public double? Loft;
            public double? Lie;
            public double? FaceToTarget;
            public double? FaceToPath;
            public double? VerticalPath;
            public double? HorizontalPath;
        }

        /// <summary>
        /// Full executable names are passed to the process start/end watchers. TryConnectAsync
        /// strips the extension before asking whether a process is running.
        /// </summary>
        private readonly string[] _foresightSimProcessNames = { "Foresight.exe", "FSX.exe" };
        private readonly object _syncRoot = new object();
        /// <summary>
        /// When false, no file watchers or read timer are created, so _lastShotCsvFileWatchers and
        /// _tryReadFileTimer stay null. That is why they are accessed with ?. and ??.
        /// </summary>
        private readonly bool _waitForShotFiles;
        private readonly ForesightClientListener _client;
        private readonly Timer _presentDataIfReadyTimer;
        private readonly FileInfo[] _lastShotCsvFiles;
        private readonly IReadOnlyList<FileSystemWatcher> _lastShotCsvFileWatchers;
        private readonly Timer _tryReadFileTimer;
        private bool _disposed;
        private StrokeData _strokeData;
        private int _testShotIdCounter;
        /// <summary>
        /// Starts at -2 while every stored record starts at -1, so the placeholder shot ID never
        /// equals the completed ID. SendTrackComplete writes here the ID it completes, which makes
        /// a second completion for the same shot return early.
        /// </summary>
        private int _lastTrackCompleteShotId = -2;
        private ShotData _lastShotData = new ShotData(-1);
        private SimulatorShotFileData _lastSimShotFileData = new SimulatorShotFileData(-1);
        private SpinData _lastSpinData = new SpinData(-1);
        private TrackerState _trackerState = new TrackerState();
        private readonly object _syncReadLastShotCsv = new object();
        /// <summary>
        /// Static and reassigned by each constructor call. The read handlers compare against
        /// _fs1Info to choose launch monitor index 0, and any other path becomes index 1.
        /// </summary>
        private static FileInfo _fs1Info;
        private static FileInfo _fs2Info;
        private readonly CompositeDisposable _sub = new CompositeDisposable();

        public ForesightClientSim(bool waitForShotFiles)
        {
            // A failed load only logs a warning and construction continues. Trajectory calculation
            // later relies on this library being present.
            if (!FlightEquationLibLoader.Load())
            {
                Log.Collect.Warn("Simulator ball flight trajectory SDK not available.");
            }

            if (!waitForShotFiles)
            {
                Log.Collect.Warn("Configured to not wait for simulator shot files. Usually to speed up capture process.");
            }

            _waitForShotFiles = waitForShotFiles;
            _client = new ForesightClientListener();
            _client.ReceivedShotData += OnReceivedShotData;
            _client.ReceivedSpinData += OnReceivedSpinData;

            // Each watcher subscription is added to _sub so that Dispose can remove all of them
            // together.
            foreach (var processName in _foresightSimProcessNames)
            {
                _sub.Add(ProcessUtils.WatchForProcessStart(processName, ForesightProcessStarted));
                _sub.Add(ProcessUtils.WatchForProcessEnd(processName, ForesightProcessEnded));
            }

            _lastShotCsvFiles = GetLastShotCsvFilePaths();

            if (_waitForShotFiles)
            {
                // Directories that do not exist now are skipped. A folder created later will not
                // be watched, because watchers are only created here.
                _lastShotCsvFileWatchers = CreateLastShotCsvFileWatchers();

                // This one-shot fallback is restarted on every shot. Three seconds later it reads
                // whichever LastShot.CSV was written most recently, in case no watcher event was
                // delivered.
                _tryReadFileTimer = new Timer
                {
                    Interval = 3.s().TotalMilliseconds,
                    AutoReset = false
                };

                _tryReadFileTimer.Elapsed += OnElapsedTryReadFileTimer;
            }

            // When waiting for files, the pipe data can sit for up to 20 seconds before completion
            // is forced. Otherwise the limit is 5 seconds.
            var timeoutTimeSpan = waitForShotFiles
                ? TimeSpan.FromSeconds(20)
                : TimeSpan.FromSeconds(5);

            Log.Collect.Debug($"Configured timeout for extra data: {timeoutTimeSpan:g}");

            // AutoReset is false, so the timer fires once per Start. OnReceivedShotData restarts
            // it for each shot, and SendTrackComplete stops it.
            _presentDataIfReadyTimer = new Timer
            {
                Interval = timeoutTimeSpan.TotalMilliseconds,
                AutoReset = false
            };

            _presentDataIfReadyTimer.Elapsed += OnElaspedSendTrackCompleteIfReadyTimer;
        }

        private List<FileSystemWatcher> CreateLastShotCsvFileWatchers()
        {
            var watchers = new List<FileSystemWatcher>();

            foreach (var file in _lastShotCsvFiles)
            {
                var dir = file.Directory;

                // The property pattern rejects both a null directory and one that is not on disk.
                if (dir is not { Exists: true })
                {
                    Log.Collect.Debug("Dir not found: " + dir?.FullName);
                    continue;
                }

                // The filter is the bare file name, so only that file in the directory raises
                // Changed or Created events.
                var fsw = new FileSystemWatcher(dir.FullName, file.Name)
                {
                    EnableRaisingEvents = true
                };

                fsw.Changed += HandleLastShotCsvFileChanged;
                fsw.Created += HandleLastShotCsvFileChanged;
                watchers.Add(fsw);

                Log.Collect.Info("Watching LastShot.CSV in dir: " + dir.FullName);
            }

            return watchers;
        }

        private static FileInfo[] GetLastShotCsvFilePaths()
        {
            string programFiles;

            // On a 64-bit OS the 32-bit Program Files folder is used. A missing variable throws
            // out of the constructor.
            if (Environment.Is64BitOperatingSystem)
            {
                programFiles = Environment.GetEnvironmentVariable("PROGRAMFILES(X86)")
                               ?? throw new EnvironmentVariableNotFoundException("PROGRAMFILES(X86)");
            }
            else
            {
                programFiles = Environment.GetEnvironmentVariable("PROGRAMFILES")
                               ?? throw new EnvironmentVariableNotFoundException("PROGRAMFILES");
            }

            _fs1Info = new FileInfo(Path.Combine(programFiles, "Foresight", "System", "LastShot.CSV"));
            _fs2Info = new FileInfo(Path.Combine(programFiles, "Foresight Sports Experience", "System", "LastShot.CSV"));

            return new[] { _fs1Info, _fs2Info };
        }

        public event Action<bool> ConnectedChanged;
        public event Action OnSensorStateChanged;
        public event Action OnTrackerStateChanged;
        public event Action OnLaunchData;
        public event Action OnStrokeData;
        public event Action OnStrokeConditionsChanged;
        public event Action<string> OnRawDataReceived;

        /// <summary>
        /// Runs under _syncRoot and does nothing if already connected. On success,
        /// IsDeviceConnected is set and ConnectedChanged is raised through
        /// SimulatorClientOnConnected. On failure, only a warning is logged, and a later process
        /// start or TryConnectAsync call retries.
        /// </summary>
        public void Connect()
        {
            lock (_syncRoot)
            {
                if (!IsDeviceConnected)
                {
                    if (_client.ConnectAndStartRead())
                    {
                        IsDeviceConnected = true;
                        Log.Collect.Debug("Successfully connected to Foresight Simulator");
                        SimulatorClientOnConnected();
                    }
                    else
                    {
                        Log.Collect.Warn("Unable to connect to Foresight Simulator. Process is running but unable to connect with pipe");
                    }
                }
            }
        }

        /// <summary>
        /// Sends a connect message and then a random shot through the same client. If the listener
        /// echoes it back, the shot runs through the normal receive path. IDs count up from 0 per
        /// instance, and exceptions are logged rather than thrown.
        /// </summary>
        public void FireTestData()
        {
            try
            {
                if (!IsDeviceConnected)
                {
                    Log.Collect.Warn("Device is not connected. Trying anyway.");
                }

                _client.SendIsConnectedMessage();

                var rand = new Random();

                // Random.Next excludes its upper bound, so elevation is 7–14, speed 40–69, back
                // spin 1500–2499 and side spin -500–499.
                var shotData = new ShotData(_testShotIdCounter++)
                {
                    AzimuthDegrees = rand.NextDouble(-3, 3),
                    ElevationDegrees = rand.Next(7, 15),
                    SpeedMetersPerSecond = rand.Next(40, 70),
                    BackSpinRpm = rand.Next(1500, 2500),
                    SideSpinRpm = rand.Next(-500, 500)
                };

                _client.SendShotMessage(ref shotData);
            }
            catch (Exception ex)
            {
                Log.Collect.Error(ex, "Unexpected error.");
            }
        }

        /// <summary>
        /// ConnectedChanged(false) is raised even when the client reports that disconnecting
        /// failed.
        /// </summary>
        private void Disconnect()
        {
            lock (_syncRoot)
            {
                if (_client.Disconnect())
                {
                    Log.Collect.Debug("Successfully disconnected from ForesightSimulator pipe");
                }
                else
                {
                    Log.Collect.Error("Unable to disconnect from ForesightSimulator pipe");
                }

                SimulatorClientOnDisconnected();
            }
        }

        private void ForesightProcessEnded()
        {
            Disconnect();
        }

        private void ForesightProcessStarted()
        {
            Connect();
        }

        /// <summary>
        /// Watcher callback. If another read holds the file lock for more than 500 ms, this event
        /// is dropped with a warning rather than queued.
        /// </summary>
        private void HandleLastShotCsvFileChanged(object sender, FileSystemEventArgs e)
        {
            var lockTaken = false;

            try
            {
                lockTaken = Monitor.TryEnter(_syncReadLastShotCsv, 500.ms());

                if (!lockTaken)
                {
                    Log.Collect.Warn("Timed out waiting for lock.");
                    return;
                }

                var file = new FileInfo(e.FullPath);
                var lmIndex = file.FullName == _fs1Info.FullName ? 0 : 1;
                var helper = new ForeSightSimDataHelper();

                // The stored record changes only when parsing succeeds, so an unreadable or
                // half-written file leaves the previous record in place.
                if (helper.TryReadLastSimulatorFileShotData(file, lmIndex, out var simDataFromFile))
                {
                    _lastSimShotFileData = simDataFromFile;
                    SendTrackCompleteIfAllRequiredDataIsAvailable();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_syncReadLastShotCsv);
                }
            }
        }

        /// <summary>
        /// Fallback read started by the _tryReadFileTimer. It shares the 500 ms lock with the
        /// watcher handler so that the two never parse the file at the same time.
        /// </summary>
        private void OnElapsedTryReadFileTimer(object sender, ElapsedEventArgs e)
        {
            var lockTaken = false;

            try
            {
                lockTaken = Monitor.TryEnter(_syncReadLastShotCsv, 500.ms());

                if (!lockTaken)
                {
                    Log.Collect.Warn("Timed out waiting for lock.");
                    return;
                }
                
                // FileInfo caches Exists and LastWriteTimeUtc from its first query. Refreshing is
                // what lets the ordering below see current file state.
                foreach (var x in _lastShotCsvFiles)
                {
                    x.Refresh();
                }

                // Picks the newest of the existing files. For example, if only the second
                // install's file exists, it is chosen and mapped to index 1.
                var lastModifiedFile = _lastShotCsvFiles
                    .Where(x => x.Exists)
                    .OrderByDescending(x => x.LastWriteTimeUtc)
                    .FirstOrDefault();

                if (lastModifiedFile == null)
                {
                    return;
                }

                var lmIndex = lastModifiedFile.FullName == _fs1Info.FullName ? 0 : 1;
                var helper = new ForeSightSimDataHelper();

                // The shared file data is written under _syncRoot, and only after a successful
                // read.
                if (helper.TryReadLastSimulatorFileShotData(lastModifiedFile, lmIndex, out var simDataFromFile))
                {
                    lock (_syncRoot)
                    {
                        _lastSimShotFileData = simDataFromFile;
                    }

                    SendTrackCompleteIfAllRequiredDataIsAvailable();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_syncReadLastShotCsv);
                }
            }
        }

        /// <summary>
        /// Timeout path. It logs which pieces are missing for the latest shot and then completes
        /// with whatever is stored. If that shot was already completed, SendTrackComplete returns
        /// without effect.
        /// </summary>
        private void OnElaspedSendTrackCompleteIfReadyTimer(object state, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                if (_lastSpinData.ShotID != _lastShotData.ShotID)
                {
                    Log.Collect.Warn("Did not get spin data for last shot");
                }

                if (_lastSimShotFileData.ShotID != _lastShotData.ShotID)
                {
                    Log.Collect.Warn("Did not get sim data for last shot");
                }

                SendTrackComplete();
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, "Unhandled exception.");
            }
        }

        /// <summary>
        /// Entry point for each new shot. It replaces the latest shot, announces ClubDetected and
        /// then Tracking, and restarts both timers. Stop followed by Start resets each countdown to
        /// its full interval.
        /// </summary>
        private void OnReceivedShotData(ShotData shotData)
        {
            lock (_syncRoot)
            {
                Log.Collect.Debug("Received shot data");
                _lastShotData = shotData;
                TrackerState = new TrackerState { StateString = "ClubDetected" };
                TrackerState = new TrackerState { StateString = "Tracking" };
                _presentDataIfReadyTimer.Stop();
                _presentDataIfReadyTimer.Start();
                _tryReadFileTimer?.Stop();
                _tryReadFileTimer?.Start();
            }

            // The raw text is built outside _syncRoot from the shotData argument, not the shared
            // field.
            if (OnRawDataReceived != null)
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("SPIN DATA:");
                stringBuilder.AppendLine("Azimuth degrees: " + shotData.AzimuthDegrees);
                stringBuilder.AppendLine("Back spin rpm: " + shotData.BackSpinRpm);
                stringBuilder.AppendLine("Elevation degrees: " + shotData.ElevationDegrees);
                stringBuilder.AppendLine("Event id: " + shotData.EventID);
                stringBuilder.AppendLine("Launchmonitor index: " + shotData.LMIndex);
                stringBuilder.AppendLine("Milliseconds since contact: " + shotData.MsSinceContact);
                stringBuilder.AppendLine("Shot id: " + shotData.ShotID);
                stringBuilder.AppendLine("Side spin rpm: " + shotData.SideSpinRpm);
                stringBuilder.AppendLine("Speed meters per second: " + shotData.SpeedMetersPerSecond);
                stringBuilder.AppendLine("Total spin rpm: " + shotData.TotalSpinRpm);
                stringBuilder.AppendLine("X start in meters: " + shotData.XstartMeters);
                stringBuilder.AppendLine("Y start in meters: " + shotData.YstartMeters);
                stringBuilder.AppendLine("Z start in meters: " + shotData.ZstartMeters);
                OnRawDataReceived(stringBuilder.ToString());
            }

            // Spin data or file data may already be present for this shot ID, so completion can
            // happen immediately.
            SendTrackCompleteIfAllRequiredDataIsAvailable();
        }

        /// <summary>
        /// Stores the latest spin record and raises OnRawDataReceived while still holding
        /// _syncRoot. It then checks readiness, because spin may be the last piece to arrive.
        /// </summary>
        private void OnReceivedSpinData(SpinData spinData)
        {
            lock (_syncRoot)
            {
                Log.Collect.Debug(".");
                _lastSpinData = spinData;

                if (OnRawDataReceived != null)
                {
                    var stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("SPIN DATA:");
                    stringBuilder.AppendLine("Back spin rpm: " + spinData.BackSpinRpm);
                    stringBuilder.AppendLine("Side spin rpm: " + spinData.SideSpinRpm);
                    stringBuilder.AppendLine("Total spin rpm: " + spinData.TotalSpinRpm);
                    OnRawDataReceived(stringBuilder.ToString());
                }
            }

            SendTrackCompleteIfAllRequiredDataIsAvailable();
        }

        /// <summary>
        /// Under one lock, takes a snapshot of the three records, marks the shot ID as completed
        /// and stops both timers. A timer or event racing with this call therefore sees the ID as
        /// already handled. The heavier trajectory work then runs outside the lock.
        /// </summary>
        private void SendTrackComplete()
        {
            ShotData lastShot;
            SpinData lastSpin;
            SimulatorShotFileData lastFileData;
            int lastShotId, lastTrackCompleteShotId;

            lock (_syncRoot)
            {
                lastShot = _lastShotData;
                lastSpin = _lastSpinData;
                lastFileData = _lastSimShotFileData;
                lastShotId = _lastShotData.ShotID;
                lastTrackCompleteShotId = _lastTrackCompleteShotId;
                _lastTrackCompleteShotId = lastShotId;
                _tryReadFileTimer?.Stop();
                _presentDataIfReadyTimer?.Stop();
            }

            // For example, after shot 5 completes, a late timeout still reads shot ID 5, which
            // equals the completed ID 5, so it returns without publishing again.
            if (lastShotId == lastTrackCompleteShotId)
            {
                Log.Collect.Warn("Shot id == Last Shot Id. This should not happen.");
                return;
            }

            Log.Collect.Debug(".");
            // The file record passed here may still be the -1 placeholder or an earlier shot's
            // record when completion was forced or file waiting is off.
            var trajectory = ForesightDataHelper.GetBallTrajectoryFromSimulatorData(lastShot, lastSpin, lastFileData);
            StrokeData = ForesightDataHelper.GetStrokeData(lastShotId, lastShot, lastSpin, null, trajectory, lastFileData);
            // Setting StrokeData first raises OnStrokeData before OnTrackerStateChanged reports
            // TrackComplete.
            TrackerState = new TrackerState("TrackComplete");
        }
        
        private void SimulatorClientOnConnected()
        {
            IsDeviceConnected = true;
            ConnectedChanged?.Invoke(IsDeviceConnected);
        }

        private void SimulatorClientOnDisconnected()
        {
            IsDeviceConnected = false;
            ConnectedChanged?.Invoke(IsDeviceConnected);
        }

        public SensorState SensorState { get; private set; }
        
        /// <summary>
        /// Listeners are notified only when the new value is not == to the current one.
        /// </summary>
        public TrackerState TrackerState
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

        public LaunchData LaunchData { get; private set; }

        /// <summary>
        /// Same rule as TrackerState: OnStrokeData is raised only when the value differs by ==.
        /// </summary>
        public StrokeData StrokeData
        {
            get => _strokeData;

            private set
            {
                if (_strokeData == value)
                {
                    return;
                }

                _strokeData = value;
                OnStrokeData?.Invoke();
            }
        }

        public StrokeConditions StrokeConditions { get; private set; }

        /// <summary>
        /// Readiness rules: spin must carry the shot's ID, and when waiting for files the CSV
        /// record must too. For example, with shot 7, spin 7 and file 6 and waiting on, it returns;
        /// when file 7 arrives the next call completes. With waiting off, the same state proceeds
        /// using file record 6.
        /// </summary>
        private void SendTrackCompleteIfAllRequiredDataIsAvailable()
        {
            Log.Collect.Debug("Checking available data.");

            lock (_syncRoot)
            {
                // isNewShot only feeds the log line. Repeat completion is blocked by the ID
                // comparison in SendTrackComplete.
                var isNewShot = _lastShotData.ShotID > _lastTrackCompleteShotId;
                var haveSpinDataForLastShot = _lastSpinData.ShotID == _lastShotData.ShotID;
                var haveFileDataForLastShot = _lastSimShotFileData.ShotID == _lastShotData.ShotID;

                Log.Collect.Debug($"Is new shot [{isNewShot}], shot id [{_lastShotData.ShotID}], spin shot id [{_lastSpinData.ShotID}], sim shot file id [{_lastSimShotFileData.ShotID}].");

                if (!haveSpinDataForLastShot)
                {
                    Log.Collect.Debug("Not ready yet, missing spin data.");
                    return;
                }

                if (!haveFileDataForLastShot)
                {
                    if (_waitForShotFiles)
                    {
                        Log.Collect.Debug("Not ready yet, missing sim file data.");
                        return;
                    }
                    else
                    {
                        Log.Collect.Debug("No sim file shot data, but configured not wait for it.");
                    }
                }
            }

            // Called after leaving the lock. SendTrackComplete takes the lock again and rechecks
            // the completed ID.
            SendTrackComplete();
        }

        public LaunchMonitorType LaunchMonitorType => LaunchMonitorType.ForesightSim;
        public bool IsDisposed { get; private set; }
        public event Action OnClientClosed;

        /// <summary>
        /// Runs once. It disconnects if connected, drops the process subscriptions, unhooks and
        /// disposes the client, then disposes any file watchers. The ?? covers the case where no
        /// watchers were created because file waiting was off.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                if (IsDeviceConnected)
                {
                    Disconnect();
                }

                _sub.Dispose();
                _client.ReceivedShotData -= OnReceivedShotData;
                _client.ReceivedSpinData -= OnReceivedSpinData;
                _client.Dispose();
                
                foreach (var x in _lastShotCsvFileWatchers ?? Array.Empty<FileSystemWatcher>())
                {
                    x.Changed -= HandleLastShotCsvFileChanged;
                    x.Created -= HandleLastShotCsvFileChanged;
                    x.Dispose();
                }
                
                _disposed = true;
                IsDisposed = true;
            }
        }

        public bool IsDeviceConnected { get; private set; }

        /// <summary>
        /// Connects synchronously, and only when a matching simulator process is already running.
        /// The returned task is always already complete.
        /// </summary>
        public Task TryConnectAsync()
        {
            if (!IsDeviceConnected)
            {
                if (_foresightSimProcessNames
                    .Select(Path.GetFileNameWithoutExtension)
                    .Any(ProcessUtils.IsProcessRunning))
                {
                    Connect();
                }
            }

            return Task.CompletedTask;
        }
    }
}
