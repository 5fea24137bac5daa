/*
 * Simulates a launch monitor with no hardware by replaying one stored stroke. The constructor
 * picks a resources folder: the repository test data folder if it exists, otherwise the
 * application base directory. From that folder it reads result.xml once and marks the device
 * connected. ParseData, which runs at construction and on each FakeStroke call, walks the tracker
 * through TrackConfirmed, parsed stroke data and TrackComplete. Each property setter raises its
 * matching event, so subscribers see the changes in that order.
 */
using System;
using System.IO;
using System.Threading;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    public class BriteTixTestDevice : ILaunchMonitorDevice
    {
        private readonly string _startTracking;
        private readonly string _trackingFinished;
        private readonly string _result;

        public BriteTixTestDevice()
        {
            // Stays null only if neither candidate folder exists, and then the device is left
            // unconnected with _result null.
            DirectoryInfo resourcesFolder = null;

            // Use repository resources data when debugging
            DirectoryInfo repositoryFolder =
                new DirectoryInfo(@"..\..\..\..\TestResources\Fake LaunchMonitor Data\BriteTix");


            // The relative path is resolved against the process's current directory, so whether
            // the repository data is found depends on where the process is started.
            if (repositoryFolder.Exists)
            {
                resourcesFolder = repositoryFolder;
                Log.Collect.Info("MotionPlateTestDevices.MotionPlateTestDevices(): Using repository test resources folder:\n" +
                    resourcesFolder);
            }
            else
            {
                var executingFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

                if (executingFolder.Exists)
                {
                    resourcesFolder = executingFolder;
                    Log.Collect.Info("BriteTixTestDevice.BriteTixTestDevice(): Using executing folder:\n" +
                        resourcesFolder);
                }
            }


            // IsDeviceConnected is set only on this path, so it is true only when a folder was
            // found and result.xml could then be read.
            if (resourcesFolder != null && resourcesFolder.Exists)
            {
                IsDeviceConnected = true;

                // The file is read once and cached, so each later FakeStroke replays the same text
                // without touching the disk.
                _result = File.ReadAllText(Path.Combine(resourcesFolder.FullName, "result.xml"));

                // Runs the full state sequence inside the constructor, which blocks construction
                // for about one second.
                ParseData();
            }
            
        }

        public bool IsDeviceConnected { get; private set; }
        public bool IsDriverInstalled { get { return true; } }
        public bool IsLibraryInstalled { get { return true; } }

        public event Action ConnectedChanged;

        #region Events

        public event Action OnSensorStateChanged;

        public event Action OnTrackerStateChanged;

        public event Action OnLaunchData;

        public event Action OnStrokeData;

        public event Action OnStrokeConditionsChanged;

        #endregion

        #region Properties

        private SensorState _sensorState;
        public SensorState SensorState {
            get { return _sensorState; }
            private set
            {
                _sensorState = value;
                // Raised synchronously after the field is stored, so handlers read the new value
                // through the getter.
                if (OnSensorStateChanged != null) OnSensorStateChanged();
            }
        }

        private TrackerState _trackerState;
        public TrackerState TrackerState {
            get { return _trackerState; }
            private set
            {
                _trackerState = value;
                if (OnTrackerStateChanged != null) OnTrackerStateChanged();
            }
        }

        private LaunchData _launchData;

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

        private StrokeData _strokeData;
        public StrokeData StrokeData {
            get { return _strokeData; }
            private set
            {
                _strokeData = value;
                if (OnStrokeData != null) OnStrokeData();
            }
        }

        private StrokeConditions _strokeConditions;
        public StrokeConditions StrokeConditions {
            get { return _strokeConditions; }
            private set
            {
                _strokeConditions = value;
                if (OnStrokeConditionsChanged != null)
                    OnStrokeConditionsChanged();
            }
        }

        public LaunchMonitorType LaunchMonitorType { get { return LaunchMonitorType.BriteTix; } }
        #endregion

        public event Action OnClientClosed;

        public bool IsAvailable()
        {
            return true;
        }

        /// <summary>
        /// Explicit implementation with no work, since connection state is settled entirely by the
        /// constructor.
        /// </summary>
        void ILaunchMonitorDevice.Connect()
        {
            // nothing to do
        }

        /// <summary>
        /// Re-parses the cached _result, blocking the caller for about one second while the three
        /// state changes fire.
        /// </summary>
        public void FakeStroke() { ParseData(); }

        private void ParseData()
        {
            var parser = new BriteTixDataParser();

            // Subscribers get three notifications in a fixed order: OnTrackerStateChanged,
            // OnStrokeData, then OnTrackerStateChanged again.
            TrackerState = new TrackerState {StateString="TrackConfirmed"};
            // The pauses space the events out in time, so listeners see TrackConfirmed, data and
            // TrackComplete as separate steps.
            Thread.Sleep(500);

            
            StrokeData = parser.ParseStrokeData(_result);

            Thread.Sleep(500);
            TrackerState = new TrackerState {StateString="TrackComplete"};
            
        }

        public void Dispose()
        {
            // nothing to do
        }
    }
}
