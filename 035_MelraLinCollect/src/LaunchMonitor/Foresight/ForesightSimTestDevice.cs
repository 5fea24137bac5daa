/*
 * Stands in for a Foresight launch monitor by replaying the last shot stored in a CSV file instead
 * of talking to hardware. SendShot is the only path that produces data: it reads the file, then
 * raises tracker-state and stroke-data events in a fixed order. Any exception along the way is
 * logged and swallowed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.LaunchMonitor.Foresight.Sim;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.LaunchMonitor.Foresight
{
    public class ForesightSimTestDevice : ILaunchMonitorDevice
    {

        private readonly string _filePath;
        private StrokeData _strokeData;

        public ForesightSimTestDevice(bool isDeviceConnected = true)
        {
            // The relative path resolves against the process's current working directory. The file
            // is therefore found only when the process runs from a directory three levels below
            // the one holding testdata.
            var baseDirectory = new DirectoryInfo(@"..\..\..\testdata\Fake LaunchMonitor Data\Foresight");
            _filePath = Path.Combine(baseDirectory.FullName, "LastShot.csv");

            IsDeviceConnected = isDeviceConnected;
        }

        

        public void Dispose()
        {

        }

        public bool IsDeviceConnected { get; private set; }

        public event Action<bool> ConnectedChanged;
        public event Action OnSensorStateChanged;
        public event Action OnTrackerStateChanged;
        public event Action OnLaunchData;
        public event Action OnStrokeData;
        public event Action OnStrokeConditionsChanged;

        public event Action<string> OnRawDataReceived;

        public TrackerState TrackerState { get; set; }

        public StrokeData StrokeData
        {
            get { return _strokeData; }
            private set
            {
                _strokeData = value;
                OnStrokeData?.Invoke();
            }
        }

        public LaunchMonitorType LaunchMonitorType => LaunchMonitorType.ForesightSim;

        public event Action OnClientClosed;

        public Task TryConnectAsync()
        {
            // Only the flag changes here; ConnectedChanged is not raised.
            IsDeviceConnected = true;

            return Task.CompletedTask;
        }

        public void SendShot()
        {
            try
            {
                var fileHelper = new ForeSightSimDataHelper();

                ForesightClientSim.SimulatorShotFileData shotData;
                // When the read returns false, this method raises no events and leaves
                // TrackerState and StrokeData as they were.
                if (fileHelper.TryReadLastSimulatorFileShotData(new FileInfo(_filePath), 2, out shotData))
                {
                    // Listeners see Tracking, then OnStrokeData from the StrokeData setter, then
                    // TrackComplete. A handler for TrackComplete can therefore already read the
                    // new StrokeData.
                    TrackerState = new TrackerState("Tracking");
                    OnTrackerStateChanged?.Invoke();   
                    
                    StrokeData = ForesightDataHelper.GetStrokeData(1, null, null, null, null, shotData);

                    TrackerState = new TrackerState("TrackComplete");
                    OnTrackerStateChanged?.Invoke();
                }
            }
            catch(Exception ex)
            {
                Log.Collect.Error(ex, "Exception occurred.");
            }
        }

        public SensorState SensorState { get; set; }
        public LaunchData LaunchData { get; set; }
        public StrokeConditions StrokeConditions { get; set; }
        public bool IsDisposed { get; set; }
    }
}
