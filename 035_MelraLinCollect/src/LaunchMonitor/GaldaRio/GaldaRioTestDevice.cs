/*
 * Simulates a GaldaRio launch monitor without hardware by replaying three XML files through
 * GaldaRioDataParser. The constructor picks a folder (a relative test-resources path, else the
 * application base directory), reads tracking, result and idle messages from it and marks the
 * device connected. FakeStrokeAsync then sets tracker and stroke properties in shot order with
 * delays, and each property setter raises its matching event. Connecting does nothing and
 * availability is always reported.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using TelnoRen.Services.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MelraLin.Collect.LaunchMonitor.GaldaRio
{
    public class GaldaRioTestDevice : ILaunchMonitorDevice
    {
        /// <summary>
        /// Raw XML read once in the constructor; these stay null when no folder was found.
        /// </summary>
        private readonly string _startTracking;
        private readonly string _trackingFinished;
        private readonly string _result;

        //Launch Monitor Device Contracts
        private SensorState _sensorState;
        private TrackerState _trackerState;
        private LaunchData _launchData;
        private StrokeData _strokeData;
        private StrokeConditions _strokeConditions;

        public GaldaRioTestDevice()
        {
            DirectoryInfo dirInfo = null;
            // A relative DirectoryInfo path resolves against the process's current directory, not
            // the executable's folder.
            var repoTestResources = new DirectoryInfo(@"..\..\..\..\TestResources\Fake LaunchMonitor Data\GaldaRio");
            if (repoTestResources.Exists)
            {
                dirInfo = repoTestResources;
                Log.Collect.Info($"Using repository test resources folder:\n{dirInfo}");
            }
            else
            {
                var executingDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                if (executingDir.Exists)
                {
                    dirInfo = executingDir;
                    Log.Collect.Info($"Using executing folder:\n{dirInfo}");
                }
            }

            // Connection is reported only when a folder was found; a folder lacking any of the
            // three files makes File.ReadAllText throw out of the constructor.
            if (dirInfo != null && dirInfo.Exists)
            {
                IsDeviceConnected = true;

                _startTracking = File.ReadAllText(Path.Combine(dirInfo.FullName, "tracking.xml"));
                _result = File.ReadAllText(Path.Combine(dirInfo.FullName, "result.xml"));
                _trackingFinished = File.ReadAllText(Path.Combine(dirInfo.FullName, "idle.xml"));
            }

        }

        #region ILaunchMonitorDevice Contracts..

        public bool IsDeviceConnected { get; }
        public event Action<bool> ConnectedChanged;

        public event Action OnSensorStateChanged;
        public event Action OnTrackerStateChanged;
        public event Action OnLaunchData;
        public event Action OnStrokeData;
        public event Action OnStrokeConditionsChanged;
        public event Action<string> OnRawDataReceived;

        /// <summary>
        /// Every setter stores the value before raising its event, so handlers read the new value;
        /// the event fires even when the value is unchanged.
        /// </summary>
        public SensorState SensorState
        {
            get
            {
                return _sensorState;
            }
            private set
            {
                _sensorState = value;
                OnSensorStateChanged?.Invoke();
            }
        }

        public TrackerState TrackerState
        {
            get { return _trackerState; }
            private set
            {
                _trackerState = value;
                OnTrackerStateChanged?.Invoke();
            }
        }

        public LaunchData LaunchData
        {
            get { return _launchData; }
            private set
            {
                _launchData = value;
                OnLaunchData?.Invoke();
            }
        }

        public StrokeData StrokeData
        {
            get { return _strokeData; }
            private set
            {
                _strokeData = value;
                OnStrokeData?.Invoke();
            }
        }

        public StrokeConditions StrokeConditions
        {
            get { return _strokeConditions; }
            private set
            {
                _strokeConditions = value;
                OnStrokeConditionsChanged?.Invoke();
            }
        }

        #endregion

        public LaunchMonitorType LaunchMonitorType => LaunchMonitorType.GaldaRio;

        public bool IsDisposed { get; private set; }

        public event Action OnClientClosed;

        public bool IsAvailable()
        {
            return true;
        }

        /// <summary>
        /// Completes at once without changing IsDeviceConnected, which is fixed by the constructor.
        /// </summary>
        Task ILaunchMonitorDevice.TryConnectAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Plays one shot: tracking state, 500 ms, stroke data, 7000 ms, then TrackComplete and the
        /// idle state. With no folder found, the XML fields are null and the first StringReader
        /// throws ArgumentNullException.
        /// </summary>
        public async Task FakeStrokeAsync()
        {
            var parser = new GaldaRioDataParser();

            TrackerState = parser.ParseTrackerState(_startTracking);
            await Task.Delay(500);

            StrokeData = parser.ParseStrokeData(_result);
            await Task.Delay(7000);

            // TrackComplete is replaced by the idle state at once, so listeners see it only
            // through the event raised in between.
            TrackerState = new TrackerState { StateString = "TrackComplete" };
            TrackerState = parser.ParseTrackerState(_trackingFinished);
        }

        /// <summary>
        /// Only sets the flag; the files were read fully in the constructor, so no handle is held.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
