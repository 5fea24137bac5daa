/*
 * Tests of the Torbetro force-plate layer: projecting each SDK frame onto the channels of one
 * plate, deciding when two listed plates count as the same device, asking for a redetect when a
 * USB serial port comes or goes, and the streamer's states when no plate is connected. The
 * projection and redetect tests call static methods of TorbetroSdkWrapper directly, with a Subject
 * or a SourceList as input, so frames and port changes arrive synchronously. The time-based cases
 * run on a HistoricalScheduler that advances virtual seconds. The streamer test builds a real
 * wrapper over the stub device, clock and scheduler types defined here.
 */
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Torbetro;
using MelraLin.Collect.Torbetro.Wrappers;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;
using Xunit;
using PlateInfo = TelroDex.DeviceInfo;
using UsbDeviceInfo = MelraLin.Win32.SystemEnvironment.DeviceInfo;

namespace MotionCatalyst.Tests.Collect.Torbetro
{
    public class TorbetroForcePlateTests
    {
        public TorbetroForcePlateTests()
        {
            // Skipped frames, device status and state errors are logged through the Collect logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Device model with no ports: its callbacks are never invoked and its change set never
        /// emits, so nothing reaches the wrapper from the Windows device side.
        /// </summary>
        private sealed class NoUsbDevices : IWindowsDeviceModel
        {
            public IDisposable AddDeviceCallback(DeviceClassInfo deviceClass, Action<UsbDeviceInfo, DeviceEventTypeEnum> callback,
                Func<UsbDeviceInfo, bool> filter = null) => Disposable.Empty;

            public IObservable<IChangeSet<UsbDeviceInfo>> CreateDeviceChangeSet(DeviceClassInfo deviceClass,
                Func<UsbDeviceInfo, bool> filter = null) => Observable.Never<IChangeSet<UsbDeviceInfo>>();

            public void Dispose() { }
        }

        /// <summary>
        /// Clock whose time is always zero on the uptime epoch; no test here checks a timestamp
        /// taken from it.
        /// </summary>
        private sealed class Clock : IPrecisionClock
        {
            public ClockEpoch Epoch => ClockEpoch.Uptime;
            public TimeSpan GetTimeSpan() => TimeSpan.Zero;
            public void Dispose() { }
        }

        /// <summary>
        /// Reports a fixed 1 ms resolution and hands out a new zero clock for every request,
        /// whatever precision is asked for.
        /// </summary>
        private sealed class ClockFactory : IPrecisionClockFactory
        {
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
            public IPrecisionClock CreateClock(bool highPrecision) => new Clock();
            public void Dispose() { }
        }

        /// <summary>
        /// Frame time sent with each frame; the projection test checks that it comes out unchanged.
        /// </summary>
        private static readonly TimeSpan Ms5 = TimeSpan.FromMilliseconds(5);

        // Two plates in the frame; the plate under test sits in slot 1 with channels fx, fy, fz, in layout generation 7.
        private static readonly float[][] TwoPlateFrame = [[1f, 2f, 3f], [10f, 20f, 30f]];

        /// <summary>
        /// Cache entry for the plate. By default it uses slot 1 and generation 7, matching
        /// TwoPlateFrame; the skip test overrides the slot to put it outside the frame.
        /// </summary>
        private static TorbetroSdkWrapper.DeviceInfoCache SlotCache(int deviceIndex = 1, long generation = 7) =>
            new(deviceIndex, ["fx", "fy", "fz"], 2, generation);

        /// <summary>
        /// Slot 1 holds [10, 20, 30]. The layout [2, 0] picks channel 2 and then channel 0, giving
        /// [30, 10]. With no layout, the count passed last (2 here) takes the first two values.
        /// </summary>
        [Theory]
        [InlineData(new[] { 2, 0 }, new[] { 30f, 10f })]
        [InlineData(null, new[] { 10f, 20f })] // the leading channels in order: plain copy
        public void A_frame_is_projected_to_the_requested_channels_of_the_plates_slot(int[] channelLayout, float[] expected)
        {
            var source = new Subject<(float[][] Data, TimeSpan FrameTime, long LayoutGeneration)>();
            var received = new List<DataEventForDevice>();
            // The cache comes through a function rather than a value, so it can change after
            // subscribing. In both tests the count passed last equals the length of each expected
            // output.
            using var _ = TorbetroSdkWrapper.ProjectToDevice(source, () => SlotCache(), channelLayout, 2).Subscribe(received.Add);

            // Generation 7 equals the cache's generation, so this frame is accepted.
            source.OnNext((TwoPlateFrame, Ms5, 7));

            // One frame in gives exactly one event out.
            var single = Assert.Single(received);
            Assert.Equal(expected, single.DataForDevice);
            Assert.Equal(Ms5, single.FrameTime);
        }

        /// <summary>
        /// Each case breaks one check against the cache built below with generation 7: no cache at
        /// all, generation 6 against 7, slot 2 where the frame has only slots 0 and 1, or channel 3
        /// where slot 1 has only channels 0 to 2.
        /// </summary>
        [Theory]
        [InlineData(false, 1, 7L, 0)] // no cache for the plate (before the first sort)
        [InlineData(true, 1, 6L, 0)]  // frame from the layout before the last sort
        [InlineData(true, 2, 7L, 0)]  // slot beyond the plates in the frame
        [InlineData(true, 1, 7L, 3)]  // channel beyond the plate's channels
        public void A_frame_that_disagrees_with_the_layout_is_skipped_and_the_stream_goes_on(
            bool hasCache, int deviceIndex, long frameGeneration, int channel)
        {
            var source = new Subject<(float[][] Data, TimeSpan FrameTime, long LayoutGeneration)>();
            var cache = SlotCache(deviceIndex);
            var cacheKnown = hasCache;
            var received = new List<DataEventForDevice>();
            // The lambda captures the locals cacheKnown and cache, so frames sent after the
            // reassignments below see the new values.
            using var _ = TorbetroSdkWrapper.ProjectToDevice(source, () => cacheKnown ? cache : null, [channel], 1)
                .Subscribe(received.Add);

            // Subscribe was given no error handler, so if the stream failed on this frame, Rx
            // would rethrow here and the test would fail. Passing both asserts therefore shows
            // that the frame was dropped and the subscription kept.
            source.OnNext((TwoPlateFrame, Ms5, frameGeneration));
            Assert.Empty(received);

            // Once the layout fits again the frames come through.
            cacheKnown = true;
            // Back to slot 1 at generation 7. The frame below gives slot 1 a fourth value so that
            // channel 3 from the last case exists.
            cache = SlotCache();
            source.OnNext(([[1f, 2f, 3f], [10f, 20f, 30f, 40f]], Ms5, 7));
            // The expected single value is that frame's slot 1 at the case's channel; for example,
            // channel 3 gives 40 and channel 0 gives 10.
            Assert.Equal(new[] { new[] { 10f, 20f, 30f, 40f }[channel] }, Assert.Single(received).DataForDevice);
        }

        /// <summary>
        /// The listed plate is S1, M1, fx/fy/fz, 1000, 600 x 400. Changing the model to M2 and the
        /// width to 500 still compares equal, while a rate of 2000 or the order fx, fz, fy makes
        /// the plates differ.
        /// </summary>
        [Theory]
        [InlineData("M2", 500f, 1000, "fx,fy,fz", true)]  // model number and size do not tell plates apart
        [InlineData("M1", 600f, 2000, "fx,fy,fz", false)] // sampling rate
        [InlineData("M1", 600f, 1000, "fx,fz,fy", false)] // channel order
        public void Plates_are_the_same_when_serial_channels_and_rate_match(string model, float width, int rate, string channels, bool same)
        {
            var listed = new PlateInfo("S1", "M1", ["fx", "fy", "fz"], 1000, new SizeF(width: 600, height: 400));
            var relisted = new PlateInfo("S1", model, channels.Split(','), rate, new SizeF(width, height: 400));

            // Both the static comparer and Device.Equals are checked, so the two must agree.
            Assert.Equal(same, Device.EqualityComparerDeviceInfo.Equals(listed, relisted));
            Assert.Equal(same, new Device(listed).Equals(new Device(relisted)));
            // Hash codes only have to match for equal plates; unequal plates may still collide.
            if (same)
            {
                Assert.Equal(Device.EqualityComparerDeviceInfo.GetHashCode(listed), Device.EqualityComparerDeviceInfo.GetHashCode(relisted));
                Assert.Equal(new Device(listed).GetHashCode(), new Device(relisted).GetHashCode());
            }
        }

        /// <summary>
        /// The port is already in the list when the subscription starts. The expected count is 1
        /// when the SDK reported no plates and 0 otherwise.
        /// </summary>
        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void A_plate_port_present_at_start_asks_for_a_redetect_after_5s_only_when_the_sdk_found_no_plates(bool sdkFoundNoPlates, int expected)
        {
            var usb = new SourceList<UsbDeviceInfo>();
            usb.Add(UsbDeviceInfo.CreateUsbDevice("USB Serial Converter"));
            // Virtual time: nothing scheduled runs until AdvanceBy moves the clock.
            var scheduler = new HistoricalScheduler();
            var redetects = 0;

            // The arguments are the port change set, the scheduler for the delay, the redetect
            // action counted here, and a query for whether the SDK found no plates.
            using var _ = TorbetroSdkWrapper.SubscribeRedetectOnUsbChange(usb.Connect(), scheduler, () => redetects++, () => sdkFoundNoPlates);

            // The port replayed at subscribe is not taken as a new plate.
            scheduler.AdvanceBy(TimeSpan.FromSeconds(4.9));
            Assert.Equal(0, redetects);
            scheduler.AdvanceBy(TimeSpan.FromSeconds(0.2));
            Assert.Equal(expected, redetects);
            // A further minute adds nothing, so the port present at start triggers at most one
            // redetect.
            scheduler.AdvanceBy(TimeSpan.FromSeconds(60));
            Assert.Equal(expected, redetects);
        }

        [Fact]
        public void A_plate_port_plugged_in_redetects_after_5s_and_one_removed_at_once()
        {
            var usb = new SourceList<UsbDeviceInfo>();
            var scheduler = new HistoricalScheduler();
            var redetects = 0;
            // The query always answers true here, so only the timing of plugging in and removing
            // is under test.
            using var _ = TorbetroSdkWrapper.SubscribeRedetectOnUsbChange(usb.Connect(), scheduler, () => redetects++, () => true);

            var port = UsbDeviceInfo.CreateUsbDevice("USB Serial Converter");
            usb.Add(port);
            scheduler.AdvanceBy(TimeSpan.FromSeconds(4.9));
            Assert.Equal(0, redetects);
            scheduler.AdvanceBy(TimeSpan.FromSeconds(0.2));
            Assert.Equal(1, redetects);

            // Removal is not delayed: one virtual millisecond later the count is already 2.
            usb.Remove(port);
            scheduler.AdvanceBy(TimeSpan.FromMilliseconds(1));
            Assert.Equal(2, redetects);
        }

        [Fact]
        public void Without_plates_a_started_streamer_falls_into_its_error_state_and_can_be_initialized_again()
        {
            // Log directory for the wrapper; the finally block removes it whatever the outcome.
            var logDir = Directory.CreateTempSubdirectory("torbetro-test-");
            try
            {
                // The device layer stand-in ends its enumeration with "no devices connected".
                using var sdk = new TorbetroSdkWrapper(logDir.FullName, new NoUsbDevices(), new ImmediateSchedulers(), new ClockFactory());
                var plate = ForcePlateIdentifierTorbetro.ToIdentifier("S1", "M1", Length2d.FromMillimeters(600, 400));
                // Starting a plate the wrapper never found throws ArgumentException.
                Assert.Throws<ArgumentException>(() => sdk.Start(plate, ["fx"]));

                using var streamer = new ForcePlateStreamerTorbetro(plate, new ForcePlateAddress(string.Empty, ForcePlateDeviceType.Torbetro),
                    sdk, new ImmediateSchedulers());
                // A new streamer is not ready until Initialize runs.
                Assert.False(streamer.Ready);

                streamer.Initialize();
                Assert.True(streamer.Ready);
                // Initialize is only taken from the uninitialized and the error state.
                Assert.Throws<InvalidOperationException>(() => streamer.Initialize());

                // With no plate behind it, starting leaves the streamer neither measuring nor
                // ready, and reading gives no frames. The handle Start returns is disposed at the
                // end of the block.
                using (streamer.Start())
                {
                    Assert.False(streamer.Measuring);
                    Assert.False(streamer.Ready);
                    Assert.Empty(streamer.Read(TimeSpan.Zero).Frames);
                }

                // From that error state Initialize is accepted again, unlike the repeated call
                // above.
                streamer.Initialize();
                Assert.True(streamer.Ready);
            }
            finally
            {
                logDir.Delete(true);
            }
        }

        [Fact]
        public void Without_the_sdk_libraries_the_torbetro_system_does_not_initialize()
        {
            // As the test name states, the run has no SDK libraries. Initialize then returns
            // false, Initialized stays false and Error holds a fixed message.
            var initializer = new HardwareSystemInitializerTorbetro(TorbetroDllLoader.Instance);

            Assert.False(initializer.Initialize());
            Assert.False(initializer.Initialized);
            Assert.Equal("Torbetro SDK not available", initializer.Error);
        }
    }
}
