/*
 * Combines three inputs for each golf shot into one StrokeData: shot data and spin data events
 * from a ForesightClientListener, and a row read from a simulator LastShot.CSV file. Each handler
 * stores its input as the latest of its kind under _syncRoot and then runs a readiness check,
 * which compares shot IDs and, when they line up, builds the trajectory and stroke data and sets
 * the tracker state to TrackComplete. Shot data also restarts a one-shot fallback timer that
 * completes the shot even if pieces are missing. When waiting for files, file watchers and a 3 s
 * retry timer feed the CSV side. Connect must succeed before any events arrive, and Dispose
 * detaches and releases the client, watchers and timers.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.ForesightGC2.FlightEquationLib;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace MelraLin.Collect.ForesightGC2.Sim
{
	public sealed class Receiver : ILaunchMonitorReceiver
	{
		/// <summary>
		/// Holds one shot's values as read from LastShot.CSV. ShotID is fixed at construction and
		/// is what the receiver matches against the shot data's ID; -1 marks "no file data yet".
		/// </summary>
		public struct SimulatorShotFileData
		{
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

			/// <summary>
			/// Leaves every value at its default (0, or null for the nullable ones), so the -1
			/// instance carries no measurements.
			/// </summary>
			public SimulatorShotFileData(int shotID)
			{
				ShotID = shotID;
			}

			/// <summary>
			/// From one row of the simulator's LastShot.CSV: the values are kept as the file gives
			/// them; the columns that have no field here (max speeds, times, roll, club height,
			/// positions and angles of the later format) are not kept.
			/// </summary>
			public SimulatorShotFileData(int id, double ballSpeedMph, double maxBallSpeedMph, double launchAngleDegrees,
				double spinRpm, double totalAggregateDistance, double launchAzimuthDegrees, double shotTime,
				double maxHeightBall, double maxHeightClub, double totalCarryDistance, double totalRollDistance,
				double totalHangTime, double? backSpinRpm, double? sideSpinRpm, double? xPositionMm, double? yPositionMm,
				double? zPositionMm, double? azimuthXDeg, double? elevationYDeg, double? maxAggregateSpeedMph)
				: this(id)
			{
				BallSpeed = ballSpeedMph;
				LaunchAngle = launchAngleDegrees;
				TotalSpin = spinRpm;
				Totaldistance = totalAggregateDistance;
				Azimuth = launchAzimuthDegrees;
				Peakheight = maxHeightBall;
				Carry = totalCarryDistance;
				// Back and side spin fields are not nullable, so a row without them stores 0
				// rather than null.
				BackSpin = backSpinRpm.GetValueOrDefault();
				SideSpin = sideSpinRpm.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Static, so every Receiver shares these paths and each constructor overwrites them.
		/// _fs1Info is the path compared against to choose the CSV format type.
		/// </summary>
		private static FileInfo _fs1Info;
		private static FileInfo _fs2Info;

		private readonly ForesightClientListener _client;
		private readonly FileInfo[] _lastShotCsvFiles;
		private readonly IReadOnlyList<FileSystemWatcher> _lastShotCsvFileWatchers;
		private readonly DisposableGroup _sub = new DisposableGroup();
		private readonly Timer _presentDataIfReadyTimer;
		private readonly Timer _tryReadFileTimer;
		private readonly bool _waitForShotFiles;
		/// <summary>
		/// Sentinels: shot, file and spin data all start at ID -1. _lastTrackCompleteShotId starts
		/// at -2 so that no real or sentinel shot counts as already completed.
		/// </summary>
		private ShotData _lastShotData = new ShotData(-1, 0);
		private SimulatorShotFileData _lastSimShotFileData = new SimulatorShotFileData(-1);
		private SpinData _lastSpinData = new SpinData(-1, 0);
		private int _lastTrackCompleteShotId = -2;
		/// <summary>
		/// Keeps the watcher handler and the retry timer from reading the CSV at the same time.
		/// _syncRoot guards the last-data fields, the completed ID and the timer restarts.
		/// </summary>
		private readonly object _syncReadLastShotCsv = new object();
		private readonly Lock _syncRoot = new Lock();
		private int _testShotIdCounter;
		private TrackerState _trackerState = new TrackerState();
		private StrokeData _strokeData;
		private bool _isDisposed;

		public Receiver(bool waitForShotFiles, LaunchMonitorIdentifier identifier, LaunchMonitorAddress address,
			LaunchMonitorMetadata metadata)
		{
			if (!FlightEquationLibLoader.Load())
			{
				Log.Collect.Warn("Simulator ball flight trajectory SDK not available.");
			}

			if (!waitForShotFiles)
			{
				Log.Collect.Warn("Configured to not wait for simulator shot files. Usually to speed up capture process.");
			}

			_waitForShotFiles = waitForShotFiles;
			Identifier = identifier;
			Address = address;
			Metadata = metadata;
			_client = new ForesightClientListener();
			_client.ReceivedShotData += OnReceivedShotData;
			_client.ReceivedSpinData += OnReceivedSpinData;
			_lastShotCsvFiles = GetLastShotCsvFilePaths();
			// Watchers and the retry timer exist only in this mode; otherwise both stay null,
			// hence the ?. calls elsewhere.
			if (_waitForShotFiles)
			{
				_lastShotCsvFileWatchers = CreateLastShotCsvFileWatchers();
				_tryReadFileTimer = new Timer { Interval = 3.s().TotalMilliseconds, AutoReset = false };
				_tryReadFileTimer.Elapsed += OnElapsedTryReadFileTimer;
			}

			// The fallback wait is longer when CSV data is awaited, since the file is written
			// after the shot data arrives.
			var timeoutSendIfReady = (waitForShotFiles) ? TimeSpan.FromSeconds(20) : TimeSpan.FromSeconds(5);
			Log.Collect.Debug($"Configured timeout for extra data: {timeoutSendIfReady:g}");
			// AutoReset false makes the timer fire once per Start, so each shot gets one fallback
			// at most.
			_presentDataIfReadyTimer = new Timer {Interval = timeoutSendIfReady.TotalMilliseconds, AutoReset = false};
			_presentDataIfReadyTimer.Elapsed += OnElaspedSendTrackCompleteIfReadyTimer;
		}

		/// <summary>
		/// Directories missing at construction are skipped and never watched later, so the result
		/// may be empty. Such a file can still be picked up by the retry timer, which refreshes the
		/// FileInfo objects.
		/// </summary>
		private List<FileSystemWatcher> CreateLastShotCsvFileWatchers()
		{
			var fsWatchers = new List<FileSystemWatcher>();
			foreach (var fileInfo in _lastShotCsvFiles)
			{
				var di = fileInfo.Directory;
				if (di?.Exists != true)
				{
					Log.Collect.Debug($"Dir not found: {di?.FullName}");
					continue;
				}

				var fileWatcher = new FileSystemWatcher(di.FullName, fileInfo.Name) {EnableRaisingEvents = true};
				fileWatcher.Changed += HandleLastShotCsvFileChanged;
				fileWatcher.Created += HandleLastShotCsvFileChanged;
				fsWatchers.Add(fileWatcher);
				Log.Collect.Info($"Watching LastShot.CSV in dir: {di.FullName}");
			}

			return fsWatchers;
		}

		/// <summary>
		/// On a 64-bit OS the 32-bit Program Files folder is used, and a missing variable throws.
		/// Index 0 (_fs1Info) is the path that yields format type 0.
		/// </summary>
		private static FileInfo[] GetLastShotCsvFilePaths()
		{
			string programFilesDirectory;
			if (Environment.Is64BitOperatingSystem)
			{
				programFilesDirectory = Environment.GetEnvironmentVariable("PROGRAMFILES(X86)") ?? throw new EnvironmentVariableNotFoundException("PROGRAMFILES(X86)");
			}
			else
			{
				programFilesDirectory = Environment.GetEnvironmentVariable("PROGRAMFILES") ?? throw new EnvironmentVariableNotFoundException("PROGRAMFILES");
			}

			_fs1Info = new FileInfo(Path.Combine(programFilesDirectory, "Foresight", "System", "LastShot.CSV"));
			_fs2Info = new FileInfo(Path.Combine(programFilesDirectory, "Foresight Sports Experience", "System", "LastShot.CSV"));
			return new[] { _fs1Info, _fs2Info };
		}

		public event Action OnClientClosed;
		public event Action OnSensorStateChanged;
		public event Action OnTrackerStateChanged;
		public LaunchMonitorIdentifier Identifier { get; }
		public LaunchMonitorAddress Address { get; }
		public LaunchMonitorMetadata Metadata { get; }

		/// <summary>
		/// Arming has no effect for the simulator; shots arrive whenever the client reports them.
		/// </summary>
		public void Arm()
		{
		}

		public void Disarm()
		{
		}

		public void Connect()
		{
			if (!_client.ConnectAndStartRead())
			{
				throw new ForesightSimException("Unable to connect to Foresight Simulator");
			}
		}

		public void Disconnect()
		{
			if (!_client.Disconnect())
			{
				throw new ForesightSimException("Unable to disconnect from Foresight Simulator");
			}

			// Raised only after the client reports a successful disconnect; Dispose does not raise
			// it.
			Disconnected?.Invoke(DisconnectReasonEnum.DisconnectByUser);
		}

		public event Action<DisconnectReasonEnum> Disconnected;

		public event Action OnLaunchData;
		public event Action OnStrokeData;
		public event Action OnStrokeConditionsChanged;
		public event Action<string> OnRawDataReceived;

		/// <summary>
		/// Sends a shot with random values through the client; the integer upper bounds are
		/// exclusive (elevation 7–14). IDs come from a counter starting at 0.
		/// </summary>
		public void FireTestData()
		{
			try
			{
				_client.SendIsConnectedMessage();
				var random = new Random();
				var ball = new ShotData(_testShotIdCounter++, 0)
				{
					AzimuthDegrees = random.NextDouble(-3, 3),
					ElevationDegrees = random.Next(7, 15),
					SpeedMetersPerSecond = random.Next(40, 70),
					BackSpinRpm = random.Next(1500, 2500),
					SideSpinRpm = random.Next(-500, 500)
				};
				_client.SendShotMessage(ref ball);
			}
			catch (Exception e)
			{
				Log.Collect.Error(e, "Unexpected error when firing test data.");
			}
		}

		private void HandleLastShotCsvFileChanged(object sender, FileSystemEventArgs e)
		{
			// If another CSV read holds the lock past 500 ms, this event is dropped with a
			// warning. The retry timer or a later Changed event may still read the file.
			if (!Monitor.TryEnter(_syncReadLastShotCsv, 500.ms()))
			{
				Log.Collect.Warn("Timed out waiting for lock.");
				return;
			}

			try
			{
				var file = new FileInfo(e.FullPath);
				// Format type 0 for the first install path and 1 for any other path.
				var lastShotCsvType = file.FullName != _fs1Info.FullName ? 1 : 0;
				var fileDataHelper = new ForeSightSimDataHelper();
				// On a failed read the stored file data is left untouched. Watchers can fire
				// several events for one write, and each one rereads the file.
				if (!fileDataHelper.TryReadLastSimulatorFileShotData(file, lastShotCsvType, out var lastData))
				{
					return;
				}

				using (_syncRoot.EnterScope())
				{
					_lastSimShotFileData = lastData;
				}

				// Runs after the scope ends; the check enters _syncRoot itself and may complete
				// the shot.
				SendTrackCompleteIfAllRequiredDataIsAvailable();
			}
			finally
			{
				Monitor.Exit(_syncReadLastShotCsv);
			}
		}

		private void OnElapsedTryReadFileTimer(object sender, ElapsedEventArgs e)
		{
			if (!Monitor.TryEnter(_syncReadLastShotCsv, 500.ms()))
			{
				Log.Collect.Warn("Timed out waiting for lock.");
				return;
			}

			try
			{
				foreach (var fileInfo in _lastShotCsvFiles)
				{
					// FileInfo caches Exists and LastWriteTimeUtc, so the objects must be
					// refreshed before choosing.
					fileInfo.Refresh();
				}

				// Picks the most recently written existing file; when neither file exists the
				// result is null and nothing is read.
				var file = _lastShotCsvFiles
					.Where(x => x.Exists)
					.MaxBy(keySelector: x => x.LastWriteTimeUtc);
				if (file == null)
				{
					return;
				}

				var lastShotCsvType = file.FullName != _fs1Info.FullName ? 1 : 0;
				var fileDataHelper = new ForeSightSimDataHelper();
				if (!fileDataHelper.TryReadLastSimulatorFileShotData(file, lastShotCsvType, out var lastData))
				{
					return;
				}

				using (_syncRoot.EnterScope())
				{
					_lastSimShotFileData = lastData;
				}

				SendTrackCompleteIfAllRequiredDataIsAvailable();
			}
			finally
			{
				Monitor.Exit(_syncReadLastShotCsv);
			}
		}

		/// <summary>
		/// The fallback timer logs any missing piece and completes anyway with whatever data is
		/// stored, which for a missing piece still belongs to an earlier shot or is the -1
		/// sentinel. Exceptions are logged here instead of escaping on the timer thread.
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

		private void OnReceivedShotData(ShotData shotData)
		{
			using (_syncRoot.EnterScope())
			{
				Log.Collect.Debug("Received shot data");
				_lastShotData = shotData;
				// Two state changes are set in a row, so OnTrackerStateChanged can fire twice,
				// with handlers running while _syncRoot is held.
				TrackerState = new TrackerState("ClubDetected");
				TrackerState = new TrackerState("Tracking");
				// Stop then Start restarts each countdown, so a new shot gets the full fallback
				// time and a fresh 3 s file retry.
				_presentDataIfReadyTimer.Stop();
				_presentDataIfReadyTimer.Start();
				_tryReadFileTimer?.Stop();
				_tryReadFileTimer?.Start();
			}

			if (OnRawDataReceived != null)
			{
				var sb = new StringBuilder();
				sb.AppendLine("SPIN DATA:");
				sb.AppendLine($"Azimuth degrees: {shotData.AzimuthDegrees}");
				sb.AppendLine($"Back spin rpm: {shotData.BackSpinRpm}");
				sb.AppendLine($"Elevation degrees: {shotData.ElevationDegrees}");
				sb.AppendLine($"Event id: {shotData.EventID}");
				sb.AppendLine($"Launchmonitor index: {shotData.LMIndex}");
				sb.AppendLine($"Milliseconds since contact: {shotData.MsSinceContact}");
				sb.AppendLine($"Shot id: {shotData.ShotID}");
				sb.AppendLine($"Side spin rpm: {shotData.SideSpinRpm}");
				sb.AppendLine($"Speed meters per second: {shotData.SpeedMetersPerSecond}");
				sb.AppendLine($"Total spin rpm: {shotData.TotalSpinRpm}");
				sb.AppendLine($"X start in meters: {shotData.XstartMeters}");
				sb.AppendLine($"Y start in meters: {shotData.YstartMeters}");
				sb.AppendLine($"Z start in meters: {shotData.ZstartMeters}");
				OnRawDataReceived(sb.ToString());
			}

			// Spin and file data often arrive after this; each of their handlers repeats the
			// check, so whichever input arrives last completes the shot.
			SendTrackCompleteIfAllRequiredDataIsAvailable();
		}

		private void OnReceivedSpinData(SpinData spinData)
		{
			using (_syncRoot.EnterScope())
			{
				Log.Collect.Debug(".");
				// Spin data only counts once its ShotID equals the stored shot's ID.
				_lastSpinData = spinData;
				if (OnRawDataReceived != null)
				{
					var sb = new StringBuilder();
					sb.AppendLine("SPIN DATA:");
					sb.AppendLine($"Back spin rpm: {spinData.BackSpinRpm}");
					sb.AppendLine($"Side spin rpm: {spinData.SideSpinRpm}");
					sb.AppendLine($"Total spin rpm: {spinData.TotalSpinRpm}");
					OnRawDataReceived(sb.ToString());
				}
			}

			SendTrackCompleteIfAllRequiredDataIsAvailable();
		}

		/// <summary>
		/// Takes a snapshot under the lock, records the shot as completed and stops both timers,
		/// then builds the results outside the lock. The ID comparison stops a double completion:
		/// once shot 7 completes, a second Changed event for the same CSV passes the readiness
		/// check again, but 7 == 7 so this returns.
		/// </summary>
		private void SendTrackComplete()
		{
			ShotData lastShotData;
			SpinData lastSpinData;
			SimulatorShotFileData lastSimData;
			int currentCsvShotId;
			int lastTrackCompleteShotId;
			using (_syncRoot.EnterScope())
			{
				lastShotData = _lastShotData;
				lastSpinData = _lastSpinData;
				lastSimData = _lastSimShotFileData;
				currentCsvShotId = _lastShotData.ShotID;
				lastTrackCompleteShotId = _lastTrackCompleteShotId;
				_lastTrackCompleteShotId = currentCsvShotId;
				_tryReadFileTimer?.Stop();
				_presentDataIfReadyTimer?.Stop();
			}

			if (currentCsvShotId == lastTrackCompleteShotId)
			{
				Log.Collect.Warn("Shot id == Last Shot Id. This should not happen.");
				return;
			}

			Log.Collect.Debug(".");
			// The trajectory is built from all three inputs and passed into the stroke data.
			// Setting StrokeData raises OnStrokeData before the state becomes TrackComplete.
			var trajectoryPoints = ForesightDataHelper.GetBallTrajectoryFromSimulatorData(lastShotData, lastSpinData, lastSimData);
			StrokeData = ForesightDataHelper.GetStrokeData(currentCsvShotId, lastShotData, lastSpinData, null, trajectoryPoints, lastSimData);
			TrackerState = new TrackerState("TrackComplete");
		}

		/// <summary>
		/// Spin data must match the shot's ID. The CSV data must match as well, unless the receiver
		/// was configured not to wait for files. Example: shot 12 with spin 12 and file data still
		/// at 11 returns when waiting; when not waiting it completes at once.
		/// </summary>
		private void SendTrackCompleteIfAllRequiredDataIsAvailable()
		{
			Log.Collect.Debug("Checking available data.");
			using (_syncRoot.EnterScope())
			{
				var isNewShot = _lastShotData.ShotID > _lastTrackCompleteShotId;
				var hasSpinData = _lastSpinData.ShotID == _lastShotData.ShotID;
				var hasSimShotFileData = _lastSimShotFileData.ShotID == _lastShotData.ShotID;
				Log.Collect.Debug($"Is new shot [{isNewShot}], shot id [{_lastShotData.ShotID}], spin shot id [{_lastSpinData.ShotID}], sim shot file id [{_lastSimShotFileData.ShotID}].");
				if (!hasSpinData)
				{
					Log.Collect.Debug("Not ready yet, missing spin data.");
					return;
				}

				if (!hasSimShotFileData)
				{
					if (_waitForShotFiles)
					{
						Log.Collect.Debug("Not ready yet, missing sim file data.");
						return;
					}

					Log.Collect.Debug("No sim file shot data, but configured not wait for it.");
				}
			}

			SendTrackComplete();
		}

		public void Dispose()
		{
			// Dispose runs once; the flag is set in finally, so a throw partway through still
			// marks the receiver disposed and later calls do nothing.
			if (_isDisposed)
			{
				return;
			}

			try
			{
				_client.Disconnect();
				_sub.Dispose();
				_client.ReceivedShotData -= OnReceivedShotData;
				_client.ReceivedSpinData -= OnReceivedSpinData;
				_client.Dispose();
				// Watchers are null when not waiting for files, so an empty array stands in.
				foreach (var watcher in (_lastShotCsvFileWatchers ?? Array.Empty<FileSystemWatcher>()))
				{
					watcher.Changed -= HandleLastShotCsvFileChanged;
					watcher.Created -= HandleLastShotCsvFileChanged;
					watcher.Dispose();
				}

				_presentDataIfReadyTimer.Dispose();
				_tryReadFileTimer?.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		public SensorState SensorState { get; private set; }

		public TrackerState TrackerState
		{
			get { return _trackerState; }
			// OnTrackerStateChanged is raised only when the new value differs from the current one
			// by ==.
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

		public StrokeData StrokeData
		{
			get { return _strokeData; }
			private set
			{
				// Compares references, so each new object from GetStrokeData raises OnStrokeData
				// even when its contents match the previous one.
				if (ReferenceEquals(_strokeData, value))
				{
					return;
				}

				_strokeData = value;
				OnStrokeData?.Invoke();
			}
		}

		public StrokeConditions StrokeConditions { get; private set; }

		public LaunchMonitorTypeEnum LaunchMonitorType => LaunchMonitorTypeEnum.ForesightSimulator;

		public bool IsDisposed => _isDisposed;
	}
}
