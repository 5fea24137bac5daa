/*
 * Checks how DeviceConnectivityBase merges the device lists of several hardware systems and
 * chooses one system to create a streamer. Small fakes stand in for each system: a SourceList the
 * test fills by hand, and a factory delegate whose null result means the system declines.
 */
using DynamicData;
using MelraLin.Collect.Core;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core
{
    public class DeviceConnectivityTests
    {
        /// <summary>
        /// Equality compares Identifier and Type, so the same plate reported by two systems counts
        /// as one device.
        /// </summary>
        private sealed record DeviceId(string Identifier, string Type) : IHardwareDeviceIdentifier<string, string>
        {
            public bool Equals(IHardwareDeviceIdentifier<string, string> other) =>
                other != null && other.Identifier == Identifier && other.Type == Type;

            public string ToStringId() => Type + "." + Identifier;
        }

        private sealed class DeviceList : IHardwareSystemConnectivityService<string, DeviceId>
        {
            /// <summary>
            /// Each fake handles exactly one device type.
            /// </summary>
            public DeviceList(string type) => Types = [type];

            public SourceList<DeviceId> Source { get; } = new();

            public IObservableList<DeviceId> Devices => Source;

            public string[] Types { get; }

            public void Dispose() => Source.Dispose();
        }

        private sealed class Factory(Func<DeviceId, string> create)
            : MelraLin.MotionCatalyst.DomainModel.Collect.IHardwareSystemStreamerFactory<DeviceId, string>
        {
            public string TryCreateStreamer(DeviceId identifier) => create(identifier);
        }

        /// <summary>
        /// Without a createStreamer, the factory returns null for every device, so the system never
        /// makes a streamer.
        /// </summary>
        private sealed class HwSystem(string type, Func<DeviceId, string> createStreamer = null)
            : IHardwareSystemStreamer<string, DeviceId, string>
        {
            private readonly DeviceList _devices = new(type);

            public SourceList<DeviceId> Reported => _devices.Source;

            public string[] Types => _devices.Types;

            public IHardwareSystemInitializer Initializer { get; } = new HardwareSystemInitializerDummy();

            public IHardwareSystemConnectivityService<string, DeviceId> ConnectivityService => _devices;

            public MelraLin.MotionCatalyst.DomainModel.Collect.IHardwareSystemStreamerFactory<DeviceId, string> StreamerFactory { get; } =
                new Factory(createStreamer ?? (_ => null));

            public void Dispose() => _devices.Dispose();
        }

        /// <summary>
        /// ImmediateSchedulers are passed in, and the asserts check each change to Reported without
        /// waiting for it to propagate.
        /// </summary>
        private sealed class Connectivity(params HwSystem[] systems)
            : DeviceConnectivityBase<string, DeviceId, string>(systems, new ImmediateSchedulers());

        [Fact]
        public void A_device_is_available_while_any_system_reports_it()
        {
            var a = new HwSystem("fp");
            var b = new HwSystem("fp");
            using var connectivity = new Connectivity(a, b);
            var plate1 = new DeviceId("plate-1", "fp");
            var plate2 = new DeviceId("plate-2", "fp");

            a.Reported.Add(plate1);
            b.Reported.AddRange([plate1, plate2]);
            // plate1, reported by both systems, appears only once.
            Assert.Equal(new[] { plate1, plate2 }, connectivity.AvailableDevices.Items.OrderBy(d => d.Identifier));

            a.Reported.Remove(plate1);
            // plate1 stays available while b still reports it, even after a has dropped it. It
            // disappears only when the last system drops it.
            Assert.Contains(plate1, connectivity.AvailableDevices.Items);

            b.Reported.Remove(plate1);
            Assert.Equal(new[] { plate2 }, connectivity.AvailableDevices.Items);
        }

        [Fact]
        public void The_first_system_of_the_devices_type_that_makes_a_streamer_wins()
        {
            var declines = new HwSystem("fp", _ => null);
            var accepts = new HwSystem("fp", id => "streamer for " + id.Identifier);
            var otherType = new HwSystem("pp", _ => "wrong system");
            // otherType comes first and would make a streamer, but its type does not match.
            // declines returns null, so the streamer from accepts is used.
            using var connectivity = new Connectivity(otherType, declines, accepts);

            Assert.Equal("streamer for plate-1", connectivity.TryCreateStreamer(new DeviceId("plate-1", "fp")));
        }

        [Theory]
        [InlineData("pp")] // no system handles the type
        [InlineData("fp")] // the only system of the type makes no streamer
        public void A_streamer_nobody_makes_is_an_error(string deviceType)
        {
            using var connectivity = new Connectivity(new HwSystem("fp", _ => null));

            // Both a type that no system handles and a null from every matching system end in
            // ArgumentOutOfRangeException rather than a null streamer.
            Assert.Throws<ArgumentOutOfRangeException>(() => connectivity.TryCreateStreamer(new DeviceId("x", deviceType)));
        }
    }
}
