/*
 * Tests of the Zebris pressure-pad code. The connectivity service turns Windows USB devices into
 * pressure-pad identifiers, and the streamer factory declines identifiers that do not name the
 * supported plate. The device list is a DynamicData SourceList that the test fills before the
 * service subscribes, and the service's filter is passed straight to Connect.
 */
using System.Reactive.Disposables;
using DynamicData;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Zebris;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Zebris
{
    public class ZebrisConnectivityTests
    {
        public ZebrisConnectivityTests()
        {
            // The streamer factory logs through the Collect logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>Windows device list the test fills; the service's filter is applied as Windows would.</summary>
        private sealed class UsbDevices : IWindowsDeviceModel
        {
            public SourceList<DeviceInfo> Present { get; } = new();

            /// <summary>
            /// Never calls back, so devices reach the service only through the change set.
            /// </summary>
            public IDisposable AddDeviceCallback(DeviceClassInfo deviceClass, Action<DeviceInfo, DeviceEventTypeEnum> callback,
                Func<DeviceInfo, bool> filter = null) => Disposable.Empty;

            public IObservable<IChangeSet<DeviceInfo>> CreateDeviceChangeSet(DeviceClassInfo deviceClass, Func<DeviceInfo, bool> filter = null) =>
                Present.Connect(filter);

            public void Dispose() => Present.Dispose();
        }

        /// <summary>
        /// Any request for a clock throws, so a factory that created a clock before declining would
        /// fail the test.
        /// </summary>
        private sealed class NoClocks : IPrecisionClockFactory
        {
            public IPrecisionClock CreateClock(bool highPrecision) => throw new InvalidOperationException("no clock is needed");
            public TimeSpan MinResolution => TimeSpan.Zero;
            public TimeSpan MaxResolution => TimeSpan.Zero;
            public void Dispose() { }
        }

        /// <summary>
        /// Only the friendly name and the instance id vary; the other fields are fixed for every
        /// device.
        /// </summary>
        private static DeviceInfo Usb(string friendlyName, string instanceId) =>
            new(friendlyName, "", "USB", Guid.Empty, instanceId, new List<Guid>());

        [Fact]
        public void Only_zebris_plates_become_pressure_pad_identifiers_with_their_instance_id()
        {
            using var windows = new UsbDevices();
            // The two kept devices both have zebris in the name, in either case, and
            // VID_1283&PID_0140 in the id, while the dropped one has neither. This test therefore
            // does not tell which of the two the filter uses.
            windows.Present.AddRange(new[]
            {
                Usb("Zebris FDM 1.5", @"USB\VID_1283&PID_0140\A1"),
                Usb("USB Mass Storage", @"USB\VID_0781&PID_5581\B2"),
                Usb("zebris PDM", @"USB\VID_1283&PID_0140\C3"),
            });
            using var service = new HardwareSystemConnectivityServiceZebris(windows, new ImmediateSchedulers());

            var ids = service.Devices.Items.ToList();

            // Sorted before comparing because the order of the change set is not asserted.
            Assert.Equal(new[] { @"USB\VID_1283&PID_0140\A1", @"USB\VID_1283&PID_0140\C3" }, ids.Select(i => i.Identifier).OrderBy(s => s));
            Assert.All(ids, i => Assert.Equal(PressurePadDeviceType.Zebris, i.Type));
            var address = service.TryGetAddress(ids[0]);
            // The address is the instance id itself.
            Assert.Equal(ids[0].Identifier, address!.Value.Address);
        }

        /// <summary>
        /// Each id differs from the supported USB\VID_1283&amp;PID_0140 form in one way: HID bus,
        /// vendor 1284, product 0141, or all lower case. The last case shows that the match is
        /// case-sensitive.
        /// </summary>
        [Theory]
        [InlineData(@"HID\VID_1283&PID_0140\A1")]
        [InlineData(@"USB\VID_1284&PID_0140\A1")]
        [InlineData(@"USB\VID_1283&PID_0141\A1")]
        [InlineData(@"usb\vid_1283&pid_0140\a1")]
        public void Streamer_factory_declines_devices_that_are_not_the_supported_plate(string instanceId)
        {
            var factory = new PressurePadStreamerFactoryZebris(new NoClocks(), null);

            // Null is the decline; nothing is thrown.
            Assert.Null(factory.TryCreateStreamer(new PressurePadIdentifier(instanceId, PressurePadDeviceType.Zebris)));
        }
    }
}
