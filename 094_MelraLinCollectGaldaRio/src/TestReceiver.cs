/*
 * Simulates a launch monitor by replaying three XML snapshots read from a folder on disk. The
 * constructor validates the folder and loads all three files into memory up front. SendFakeShot
 * parses them with GaldaRioDataParser and assigns the results to properties whose private setters
 * raise the matching change events, so subscribers see a tracking state, then stroke data, then
 * two tracker-state updates. Connecting, arming and disposing do nothing. GetFakeDataFilePaths
 * finds candidate folders that hold all three files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.GaldaRio
{
    public sealed class TestReceiver : ILaunchMonitorReceiver, IDisposable, ILaunchMonitorReceiverFake
    {
        private const string DataFileNameIdle = "idle.xml";
        private const string DataFileNameResult = "result.xml";
        private const string DataFileNameTracking = "tracking.xml";

        /// <summary>
        /// Used only by GetFakeDataFilePaths, which requires every one of these names to be
        /// present, so their order does not matter.
        /// </summary>
        private static readonly string[] DataFileNames = [DataFileNameTracking, DataFileNameResult, DataFileNameIdle];

        private readonly string _result;
        private readonly string _startTracking;
        private readonly string _trackingFinished;

        private LaunchData _launchData;
        private SensorState _sensorState;
        private StrokeConditions _strokeConditions;
        private StrokeData _strokeData;
        private TrackerState _trackerState;

        public TestReceiver(
            LaunchMonitorIdentifier identifier,
            LaunchMonitorAddress address,
            LaunchMonitorMetadata metadata)
        {
            Identifier = identifier ??
                         throw new ArgumentNullException(nameof(identifier));
            Address = address;
            Metadata = metadata;
            // A default address and one with a null path are both reported as a missing argument.
            if (address.IsDefault() || address.Address == null)
                throw new ArgumentNullException(nameof(address));
            // The address string is used as a folder path, which must already exist.
            var fakeDataFolder = new DirectoryInfo(address.Address);
            if (!fakeDataFolder.Exists)
                throw new ArgumentException(nameof(address), new DirectoryNotFoundException())
                        .AddData(fakeDataFolder.FullName, nameof(fakeDataFolder.FullName));
            // All three files are read here, so a missing or unreadable file fails construction
            // rather than a later SendFakeShot.
            _startTracking = File.ReadAllText(Path.Combine(fakeDataFolder.FullName, DataFileNameTracking));
            _result = File.ReadAllText(Path.Combine(fakeDataFolder.FullName, DataFileNameResult));
            _trackingFinished = File.ReadAllText(Path.Combine(fakeDataFolder.FullName, DataFileNameIdle));
        }

        public event Action OnLaunchData;

        public event Action<string> OnRawDataReceived;

        public event Action OnSensorStateChanged;

        public event Action OnStrokeConditionsChanged;

        public event Action OnStrokeData;

        public event Action OnTrackerStateChanged;

        public event Action<DisconnectReasonEnum> Disconnected;

        public LaunchMonitorIdentifier Identifier { get; }

        public LaunchData LaunchData
        {
            get => _launchData;
            // Each assignment raises OnLaunchData synchronously on the caller's thread, even when
            // the new value equals the old one.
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

        public LaunchMonitorAddress Address { get; }

        public LaunchMonitorMetadata Metadata { get; }

        /// <summary>
        /// Returns only folders that contain all three data files, so the result may hold zero, one
        /// or two paths; it is lazy and checks the disk on each enumeration.
        /// </summary>
        public static IEnumerable<string> GetFakeDataFilePaths()
        {
            // The relative path is resolved against the process's current working directory, while
            // the second entry is the application's base directory.
            var rootFolders = new[]
            {
                new DirectoryInfo(@"..\..\..\testdata\Fake LaunchMonitor Data\GaldaRio"),
                new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory)
            };
            foreach (var directoryInfo in rootFolders
                         .Where(directoryInfo => DataFileNames
                             .Select(v => File.Exists(Path.Combine(directoryInfo.FullName, v)))
                             .All(v => v)))
                yield return directoryInfo.FullName;
        }

        /// <summary>
        /// Arming has no effect; a shot is produced only when SendFakeShot is called.
        /// </summary>
        public void Arm()
        {
        }

        public void Disarm()
        {
        }

        /// <summary>
        /// There is no real connection, so nothing is opened and nothing is raised here.
        /// </summary>
        public void Connect()
        {
            return;
        }

        public void Disconnect()
        {
            return;
        }

        public void Dispose()
        {
            return;
        }

        /// <summary>
        /// A new parser is made for each shot, and the cached XML is parsed again every time.
        /// Subscribers get the tracking state first, the stroke data about 500 ms later, and the
        /// final states after another 7000 ms, so one call takes roughly 7.5 s.
        /// </summary>
        public async Task SendFakeShot()
        {
            var parser = new GaldaRioDataParser();
            TrackerState = parser.ParseTrackerState(_startTracking);
            await Task.Delay(500);
            StrokeData = parser.ParseStrokeData(_result);
            await Task.Delay(7000);
            // The two assignments in a row raise OnTrackerStateChanged twice: once for
            // "TrackComplete", then once for the state parsed from the idle file.
            TrackerState = new TrackerState("TrackComplete");
            TrackerState = parser.ParseTrackerState(_trackingFinished);
        }
    }
}
