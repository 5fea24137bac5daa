/*
 * Stands in for a BriteTix launch monitor by replaying two recorded shot messages from XML files.
 * The constructor finds a resource folder and loads both files. SendFakeProStudioShot and
 * SendFakeTruGolfE6Shot run the real parsers on them and emit TrackConfirmed, the stroke data and
 * TrackComplete with half-second pauses between them. Each private property setter stores its
 * value and then raises its event. Connecting completes at once, and disposing only sets a flag.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.LaunchMonitor;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.LaunchMonitor.BriteTix
{
    public class BriteTixTestDevice : ILaunchMonitorDevice, IDisposable
    {
        private readonly string _proStudioFakeMessage;
        private SensorState _sensorState;

        private LaunchData _launchData;
        private StrokeData _strokeData;
        private TrackerState _trackerState;
        private readonly string _trugolfE6FakeMessage;
        private StrokeConditions _strokeConditions;

        public BriteTixTestDevice()
        {
            DirectoryInfo testResourcesFolder = null;
            // If running in test, use test resources folder
            var localFolder = new DirectoryInfo(@"..\..\..\..\TestResources\Fake LaunchMonitor Data\BriteTix");
            if (localFolder.Exists)
            {
                testResourcesFolder = localFolder;
                Log.Collect.Info("Using repository test resources folder:\n" + testResourcesFolder);
            }
            else
            {
                var executeFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                if (executeFolder.Exists)
                {
                    testResourcesFolder = executeFolder;
                    Log.Collect.Info("Using executing folder:\n" + testResourcesFolder);
                }
            }

            // Both files must exist in the chosen folder, because File.ReadAllText throws from the
            // constructor otherwise. With no folder, IsDeviceConnected stays false and both
            // messages stay null.
            if (testResourcesFolder != null && testResourcesFolder.Exists)
            {
                IsDeviceConnected = true;
                _trugolfE6FakeMessage =
                    File.ReadAllText(Path.Combine(testResourcesFolder.FullName, "trugolf-e6.xml"));
                _proStudioFakeMessage =
                    File.ReadAllText(Path.Combine(testResourcesFolder.FullName, "prostudio.xml"));
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// Get-only, so the value is fixed by the constructor and never changes afterwards.
        /// </summary>
        public bool IsDeviceConnected { get; }

        public event Action<bool> ConnectedChanged;

        public SensorState SensorState
        {
            get => _sensorState;
            // The field is set before the event is invoked, so handlers read the new state from
            // the getter.
            private set
            {
                _sensorState = value;
                OnSensorStateChanged?.Invoke();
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

        public LaunchData LaunchData
        {
            get => _launchData;
            private set
            {
                _launchData = value;
                OnLaunchData?.Invoke();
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

        public StrokeConditions StrokeConditions
        {
            get => _strokeConditions;
            private set
            {
                _strokeConditions = value;
                OnStrokeConditionsChanged?.Invoke();
            }
        }

        public LaunchMonitorType LaunchMonitorType => LaunchMonitorType.BriteTix;

        public bool IsDisposed { get; private set; }

        public event Action OnClientClosed;
        public event Action OnSensorStateChanged;
        public event Action OnTrackerStateChanged;
        public event Action OnLaunchData;
        public event Action OnStrokeData;
        public event Action OnStrokeConditionsChanged;
        public event Action<string> OnRawDataReceived;

        /// <summary>
        /// Explicit implementation that completes immediately, because there is nothing to connect
        /// to.
        /// </summary>
        Task ILaunchMonitorDevice.TryConnectAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Blocks the calling thread for about one second through two Thread.Sleep calls.
        /// LaunchData is never assigned; only TrackConfirmed, StrokeData and TrackComplete are
        /// emitted, in that order.
        /// </summary>
        public void SendFakeProStudioShot()
        {
            try
            {
                var parser = new BriteTixProStudioDataParser();

                TrackerState = new TrackerState("TrackConfirmed");
                Thread.Sleep(500);
                // If no resource folder was found, the message is null and GetProStudioData throws
                // ArgumentNullException. The catch logs it before StrokeData or TrackComplete are
                // set.
                StrokeData = parser.GetProStudioData(_proStudioFakeMessage);
                Thread.Sleep(500);
                TrackerState = new TrackerState("TrackComplete");
            }
            catch (Exception ex)
            {
                Log.Collect.Error(ex, "Exception occurred.");
            }
        }

        public void SendFakeTruGolfE6Shot()
        {
            try
            {
                var parser = new BriteTixTruGolfE6DataParser();

                TrackerState = new TrackerState("TrackConfirmed");
                Thread.Sleep(500);
                // Unlike the ProStudio case, a null or unparseable message does not throw here.
                // ParseStrokeData returns null, StrokeData becomes null and TrackComplete is still
                // emitted.
                StrokeData = parser.ParseStrokeData(_trugolfE6FakeMessage);
                Thread.Sleep(500);
                TrackerState = new TrackerState("TrackComplete");
            }
            catch (Exception ex)
            {
                Log.Collect.Error(ex, "Exception occurred.");
            }
        }
    }
}
