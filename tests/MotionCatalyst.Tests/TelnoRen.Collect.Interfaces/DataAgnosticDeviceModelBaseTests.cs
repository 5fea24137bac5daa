using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Services.Logging;
using Xunit;

namespace MotionCatalyst.Tests.CollectInterfaces
{
    /// <summary>
    /// The device model base: a device is enabled only while it is connected, disabled whatever
    /// its state, and a change of connectivity is reported once.
    /// </summary>
    public class DataAgnosticDeviceModelBaseTests
    {
        static DataAgnosticDeviceModelBaseTests()
        {
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        private sealed class Model : DataAgnosticDeviceModelBase
        {
            public bool DevicePresent;
            public readonly List<bool> EnableCalls = new();

            public override DeviceType DeviceType => DeviceType.LaunchMonitor;
            public override IDataAgnosticDevice Device => null;
            protected override bool RequiresConnectivityPolling => false;
            protected override bool CheckConnectivity() => DevicePresent;
            protected override bool TryEnable(bool doEnable) { EnableCalls.Add(doEnable); return true; }
            public override void OnApplicationStartup() { }
            public override void OnApplicationExiting() { }
            public override void Dispose() { }
        }

        [Fact]
        public void Enabling_ReachesTheDeviceOnlyWhileConnected()
        {
            var model = new Model();
            var connectedChanges = 0;
            model.ConnectedChanged += (s, e) => connectedChanges++;

            model.IsEnabled = true;                 // not connected: only the flag is kept
            Assert.Empty(model.EnableCalls);

            model.DevicePresent = true;
            model.UpdateConnectivity();
            model.UpdateConnectivity();             // no change, no second event
            Assert.True(model.IsConnected);
            Assert.Equal(1, connectedChanges);

            model.IsEnabled = false;                // disabling always reaches the device
            model.IsEnabled = true;                 // connected now: enabled
            Assert.Equal(new[] { false, true }, model.EnableCalls);

            model.DevicePresent = false;
            model.UpdateConnectivity();
            Assert.False(model.IsConnected);
            Assert.Equal(2, connectedChanges);
        }
    }
}
