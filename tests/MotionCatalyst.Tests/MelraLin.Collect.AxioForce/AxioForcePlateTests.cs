/*
 * Tests the AxioForce force plate code at its seams without the native SDK. The static tare gates
 * and clock-sync helpers are fed hand-built sample windows. AxioForceNativeWrapper is driven
 * through its sample-processing, discovery and error entry points, and the connectivity service,
 * streamer and status monitor react to what it publishes. Small fake classes supply the Windows
 * device model, the driver inspector and the clock factory. Warning streams are read through
 * Replayed, which captures what a replaying stream holds at that moment.
 */
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.AxioForce;
using MelraLin.Collect.AxioForce.PInvoke;
using MelraLin.Collect.AxioForce.Wrappers;
using MelraLin.Collect.AxioForce.Wrappers.ClockSync;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;
using Xunit;
using PlateInfo = MelraLin.Collect.AxioForce.Wrappers.DeviceInfo;
using UsbDeviceInfo = MelraLin.Win32.SystemEnvironment.DeviceInfo;

namespace MotionCatalyst.Tests.Collect.AxioForce
{
    public class AxioForcePlateTests
    {
        public AxioForcePlateTests()
        {
            // Device changes, start failures and SDK warnings are logged through the Collect logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>The USB devices Windows reports, filtered the way the device model filters them.</summary>
        private sealed class UsbDevices : IWindowsDeviceModel
        {
            /// <summary>
            /// Tests add and remove entries here to simulate plugging and unplugging; the service
            /// sees them through CreateDeviceChangeSet.
            /// </summary>
            public SourceList<UsbDeviceInfo> Present { get; } = new();

            /// <summary>
            /// Returns an empty subscription and never calls back, so devices arrive only through
            /// the change set.
            /// </summary>
            public IDisposable AddDeviceCallback(DeviceClassInfo deviceClass, Action<UsbDeviceInfo, DeviceEventTypeEnum> callback,
                Func<UsbDeviceInfo, bool> filter = null) => Disposable.Empty;

            /// <summary>
            /// Connect applies the caller's filter, so the service under test decides which devices
            /// it sees. With no filter, every device passes.
            /// </summary>
            public IObservable<IChangeSet<UsbDeviceInfo>> CreateDeviceChangeSet(DeviceClassInfo deviceClass,
                Func<UsbDeviceInfo, bool> filter = null) => Present.Connect(filter ?? (_ => true));

            public void Dispose() => Present.Dispose();
        }

        /// <summary>
        /// Reports the same driver for every device, including the mouse, so any difference in
        /// warnings comes from which devices the service considers.
        /// </summary>
        private sealed class Drivers(string driver) : IDeviceDriverInspector
        {
            public string GetDriverServiceName(string deviceInstanceId) => driver;
        }

        private sealed class Clock : IPrecisionClock
        {
            /// <summary>
            /// Always reads zero; no test here depends on elapsed time.
            /// </summary>
            public ClockEpoch Epoch => ClockEpoch.Uptime;
            public TimeSpan GetTimeSpan() => TimeSpan.Zero;
            public void Dispose() { }
        }

        private sealed class ClockFactory : IPrecisionClockFactory
        {
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
            public IPrecisionClock CreateClock(bool highPrecision) => new Clock();
            public void Dispose() { }
        }

        /// <summary>
        /// The argument order is Fz, Fx, Mx, My, with every value except Fz defaulting to zero.
        /// </summary>
        private static ForceValues F(float fz, float fx = 0, float mx = 0, float my = 0) =>
            new() { Fx = fx, Fz = fz, Mx = mx, My = my };

        // Samples 1 ms apart, as the plate streams them.
        private static (TimeSpan Timestamp, ForceValues Values)[] Window(params ForceValues[] values) =>
            values.Select((v, i) => (TimeSpan.FromMilliseconds(i), v)).ToArray();

        // The warnings a replaying stream holds right now.
        private static List<AxioForceUserWarning> Replayed(IObservable<AxioForceUserWarning> warnings)
        {
            // Subscribing and disposing at once collects only what the stream replays on
            // subscription.
            var held = new List<AxioForceUserWarning>();
            warnings.Subscribe(held.Add).Dispose();
            return held;
        }

        /// <summary>
        /// Defaults to Connected; tests pass Error to list a plate that reports a fault.
        /// </summary>
        private static PlateInfo Plate(string port, string id, DeviceStateC state = DeviceStateC.Connected) =>
            new(new DeviceInfoC { Port = port, Id = id, Type = "LaunchPad", State = state, SensorCount = 8 });

        // ---- Quick tare (zero set) on samples the test builds ----

        // 2 kgf = 19.61 N is the largest Fz an unloaded plate may show; channels may swing ±0.5 kgf (4.9 N) and ±5 Nm.
        [Theory]
        [InlineData(-1f, 1f, 0f, 0f, false, null)]
        [InlineData(19f, 19f, 0f, 0f, false, null)]          // steady, just under 2 kgf
        [InlineData(19f, 20f, 0f, 0f, false, "load detected")] // a peak just over 2 kgf
        [InlineData(-30f, -30f, 0f, 0f, false, "load detected")]
        [InlineData(-30f, -30f, 0f, 0f, true, null)]         // bias recovery tolerates the negative offset it removes
        [InlineData(30f, 30f, 0f, 0f, true, "load detected")]  // ... but not a load
        [InlineData(0f, 0f, 6f, 0f, false, "force variation")]
        [InlineData(0f, 0f, 0f, 6f, false, "moment variation")]
        public void The_settle_gate_lets_a_tare_through_only_on_an_unloaded_steady_plate(
            float fzLow, float fzHigh, float fxSwing, float mxSwing, bool biasRecovery, string expected)
        {
            // Builds four samples alternating low and high: Fz moves between fzLow and fzHigh,
            // while Fx and Mx move between minus and plus the swing. For the row with fxSwing 6,
            // Fx runs from -6 to 6 N, beyond the 4.9 N allowed. For 19 and 20, Fz crosses 19.61 N
            // only at its peaks.
            var window = Window(
                F(fzLow, -fxSwing, -mxSwing), F(fzHigh, fxSwing, mxSwing), F(fzLow, -fxSwing, -mxSwing), F(fzHigh, fxSwing, mxSwing));

            var reason = ForcePlateStreamerAxioForce.DescribeLoadOrInstability(window, biasRecovery);

            if (expected is null)
            {
                Assert.Null(reason);
            }
            else
            {
                // StartsWith lets the reason carry more detail after its leading phrase.
                Assert.StartsWith(expected, reason);
            }
        }

        // The first sample is the last one before the suppression gap and is left out of the mean.
        [Theory]
        [InlineData(0f, 0f, null)]
        [InlineData(25f, 0f, "residual force")]   // mean 25 N > 2 kgf
        [InlineData(15f, 0f, null)]               // mean 15 N < 2 kgf
        [InlineData(0f, 6f, "residual moment")]   // mean 6 Nm > 5 Nm
        public void After_a_tare_the_new_zero_is_kept_only_without_a_residual_load(float meanFz, float meanMy, string expected)
        {
            // Starts with a 500 N sample that the mean must leave out. Then come ten samples
            // alternating meanFz + 1 and meanFz - 1, so their mean is exactly meanFz: 25 N is over
            // 19.61 N and 15 N is under it.
            var tail = new[] { F(500f) }
                .Concat(Enumerable.Range(0, 10).Select(i => F(meanFz + (i % 2 == 0 ? 1f : -1f), my: meanMy)))
                .ToArray();

            var problem = ForcePlateStreamerAxioForce.DescribeResidualLoad(Window(tail));

            if (expected is null)
            {
                Assert.Null(problem);
            }
            else
            {
                Assert.StartsWith(expected, problem);
            }
        }

        [Fact]
        public void A_tare_with_no_sample_after_the_suppression_gap_is_not_trusted()
        {
            // The window holds only the sample before the gap, so there is nothing to average.
            Assert.Equal("no post-suppression samples.", ForcePlateStreamerAxioForce.DescribeResidualLoad(Window(F(0f))));
        }

        // ---- Samples from the SDK wrapper ----

        [Fact]
        public void A_wrapped_sample_reaches_the_data_stream_with_its_forces_and_without_clock_sync_its_arrival_time()
        {
            using var wrapper = new AxioForceNativeWrapper();
            var received = new List<DataEvent>();
            using var _ = wrapper.DataStream.Subscribe(received.Add);

            // The second sample has only a device name and zero values; the test expects it not to
            // reach the stream.
            wrapper.ProcessSamples(
                [
                    new WrappedSample
                    {
                        DeviceName = "COM3", SdkTimestampUs = 5_000, ArrivalTicks = 123_456,
                        Fx = 1f, Fy = 2f, Fz = 700f, Mx = 4f, My = 5f, Mz = 6f, SensorCount = 8,
                    },
                    new WrappedSample { DeviceName = "COM4" },
                ],
                1);

            var single = Assert.Single(received);
            Assert.Equal("COM3", single.DeviceName);
            Assert.Equal(new[] { 1f, 2f, 700f, 4f, 5f, 6f }, single.Values.ToArray());
            // The timestamp is ArrivalTicks read as TimeSpan ticks rather than SdkTimestampUs,
            // since no clock sync has run.
            Assert.Equal(TimeSpan.FromTicks(123_456), single.Timestamp);
            Assert.Equal(8, single.SensorCount);
        }

        // ---- Connection state ----

        [Fact]
        public void Listed_plates_become_force_plates_and_a_disconnected_plate_leaves_until_it_is_listed_without_error()
        {
            using var wrapper = new AxioForceNativeWrapper();
            using var connectivity = new HardwareSystemConnectivityServiceAxioForce(new ImmediateSchedulers(), wrapper);

            // A plate without a port is not complete enough to open.
            wrapper.ApplyDiscoveredDevices([Plate("COM3", "11.00AB"), Plate("", "11.00CD")]);

            // Only the COM3 plate is listed. Its id and LaunchPad type yield device id 11.00AB and
            // model LaunchPadV12.
            var plate = Assert.Single(connectivity.Devices.Items);
            Assert.Equal(ForcePlateDeviceType.AxioForce, plate.Type);
            Assert.Equal("11.00AB", ForcePlateIdentifierAxioForce.GetDeviceId(plate));
            Assert.Equal(AxioForceDeviceModel.LaunchPadV12, ForcePlateIdentifierAxioForce.GetDeviceModel(plate));
            Assert.NotNull(connectivity.TryGetAddress(plate));

            // SDK code 1003: the plate stopped sending data.
            wrapper.HandleError(new ErrorEvent("COM3", 1003, "Device disconnected", 0, "error"));
            // The error alone removes the plate and its address, with no new device list needed.
            Assert.Empty(connectivity.Devices.Items);
            Assert.Null(connectivity.TryGetAddress(plate));

            // A plate that is listed but in the Error state does not return; only the Connected
            // listing that follows restores it.
            wrapper.ApplyDiscoveredDevices([Plate("COM3", "11.00AB", DeviceStateC.Error)]);
            Assert.Empty(connectivity.Devices.Items);

            wrapper.ApplyDiscoveredDevices([Plate("COM3", "11.00AB")]);
            Assert.Single(connectivity.Devices.Items);
        }

        [Fact]
        public async Task A_plate_whose_SDK_does_not_start_goes_to_error_and_delivers_nothing_until_initialized_again()
        {
            // The wrapper is not initialized, as when the SDK is missing: every device start fails.
            using var wrapper = new AxioForceNativeWrapper();
            var identifier = new ForcePlateIdentifier("11.00AB", ForcePlateDeviceType.AxioForce);
            using var streamer = new ForcePlateStreamerAxioForce(identifier, default, wrapper, new ImmediateSchedulers());

            // Initialize reports ready although the SDK is not initialized; the failure shows only
            // when Start tries the device.
            streamer.Initialize();
            Assert.True(streamer.Ready);

            // Start's handle is disposed when the block ends. Inside the block, the failed start
            // leaves the streamer neither measuring nor ready, with no frames to read and quick
            // tare refused.
            using (streamer.Start())
            {
                Assert.False(streamer.Measuring);
                Assert.False(streamer.Ready);
                Assert.Empty(streamer.Read(TimeSpan.Zero).Frames);
                Assert.Equal(QuickTareResult.DeviceNotReady, await streamer.TryQuickTareAsync());
            }

            // Calling Initialize again clears the error, so a later start can be tried.
            streamer.Initialize();
            Assert.True(streamer.Ready);
        }

        [Fact]
        public void Without_the_SDK_the_system_exists_with_no_plates_and_makes_no_streamers()
        {
            // Relies on the SDK library being absent in the test environment, which the first
            // assert confirms.
            using var system = new HardwareSystemAxioForce(
                AxioForceDllLoader.Instance, new ClockFactory(), new ImmediateSchedulers(), new AxioForceSettings());

            Assert.False(AxioForceDllLoader.Instance.IsDllAvailable);
            Assert.False(system.Initializer.Initialized);
            Assert.Contains("AxioForce", system.Initializer.Error);
            // With no library, no native wrapper is made. Connectivity then lists nothing and the
            // factory returns null instead of a streamer.
            Assert.Null(system.NativeWrapper);
            Assert.Empty(system.ConnectivityService.Devices.Items);
            Assert.Null(system.StreamerFactory.TryCreateStreamer(new ForcePlateIdentifier("11.00AB", ForcePlateDeviceType.AxioForce)));
        }

        [Theory]
        [InlineData("WinUSB", true)]
        [InlineData("libusbK", true)]
        [InlineData("usbser", false)]
        public void A_launchpad_on_a_driver_without_a_COM_port_raises_one_warning_while_it_is_plugged_in(string driver, bool warns)
        {
            using var usb = new UsbDevices();
            using var connectivity = new HardwareSystemConnectivityServiceAxioForce(
                new ImmediateSchedulers(), null, usb, new Drivers(driver));
            var warnings = new List<AxioForceUserWarning>();
            using var _ = connectivity.DriverWarnings.Subscribe(warnings.Add);
            // Unlike the mouse, which reports the same driver but never warns, this entry counts
            // as a LaunchPad.
            var launchpad = new UsbDeviceInfo("AxioForce Launchpad", "", "USB", Guid.Empty, @"USB\VID_0483&PID_5710\0001", []);

            usb.Present.Add(new UsbDeviceInfo("Mouse", "", "USB", Guid.Empty, @"USB\VID_046D&PID_C077\0002", []));
            usb.Present.Add(launchpad);
            // Added twice to show that a second copy raises no second warning. HasDriverMismatch
            // is checked again only after both copies are removed.
            usb.Present.Add(launchpad);

            // Per the test name, WinUSB and libusbK give the LaunchPad no COM port and so warn,
            // while usbser does not.
            var expected = warns ? new[] { AxioForceUserWarning.LaunchpadDriverMismatch } : Array.Empty<AxioForceUserWarning>();
            Assert.Equal(expected, warnings);
            Assert.Equal(warns, connectivity.HasDriverMismatch);

            usb.Present.Remove(launchpad);
            usb.Present.Remove(launchpad);
            Assert.False(connectivity.HasDriverMismatch);
        }

        // ---- SDK licence tier ----

        [Fact]
        public void The_Free_tier_raises_the_licence_warning_and_a_licensed_SDK_withholds_it()
        {
            var errors = new Subject<ErrorEvent>();
            AxioForceLicenseStatus? status = new AxioForceLicenseStatus(AxioForceLicenseTier.Free, "no key accepted");
            // The monitor reads the licence through this function, so reassigning status between
            // steps changes what the next read returns.
            using var monitor = new AxioForceSdkStatusMonitor(errors, () => status);

            monitor.CheckLicense("start");
            Assert.Equal(AxioForceLicenseTier.Free, monitor.LicenseTier);
            Assert.Equal(new[] { AxioForceUserWarning.LicenseInactive }, Replayed(monitor.Warnings));

            // A licence event (1010-1012) makes the monitor read the status again.
            status = new AxioForceLicenseStatus(AxioForceLicenseTier.Licensed, "");
            errors.OnNext(new ErrorEvent(null, 1011, "licence changed", 0, "warning"));
            Assert.Equal(AxioForceLicenseTier.Licensed, monitor.LicenseTier);
            // After the re-read the warning is gone, so the stream replays the current state
            // rather than past warnings.
            Assert.Empty(Replayed(monitor.Warnings));

            // An unreadable status keeps the known tier.
            status = null;
            monitor.CheckLicense("again");
            Assert.Equal(AxioForceLicenseTier.Licensed, monitor.LicenseTier);
        }

        [Fact]
        public void A_plate_without_a_calibration_model_warns_once()
        {
            var errors = new Subject<ErrorEvent>();
            using var monitor = new AxioForceSdkStatusMonitor(errors, () => null);

            // Two 1020 errors for COM3 and one for COM4 give two warnings, one per plate; a repeat
            // for the same plate adds nothing.
            errors.OnNext(new ErrorEvent("COM3", 1020, "model download failed", 0, "error"));
            errors.OnNext(new ErrorEvent("COM3", 1020, "model download failed", 0, "error"));
            errors.OnNext(new ErrorEvent("COM4", 1020, "model download failed", 0, "error"));

            Assert.Equal(
                new[] { AxioForceUserWarning.ModelUnavailable, AxioForceUserWarning.ModelUnavailable },
                Replayed(monitor.Warnings));
        }

        // ---- Clock sync ----

        // The SDK offset may be off by whole 2^32 µs wraps; it is brought into ±2^31 µs.
        [Theory]
        [InlineData(4294967000L, -296L, -4294967296L)]
        [InlineData(-4294967000L, 296L, 4294967296L)]
        [InlineData(8589934892L, 300L, -8589934592L)]
        [InlineData(1000L, 1000L, 0L)]
        public void The_clock_sync_offset_is_corrected_by_whole_wraps(long raw, long corrected, long shift)
        {
            // Traced: 4294967000 is past 2^31, so one wrap of 4294967296 is taken off, leaving
            // -296 with a shift of -4294967296. 8589934892 needs two wraps to reach 300. 1000 is
            // already in range.
            Assert.Equal((corrected, shift), AxioForceNativeWrapper.ApplyUint32WrapCorrection(raw));
        }

        // S = skipped (another plate holds the SDK), F = failed, Y = synced; delays 1, 2, 3 s.
        [Theory]
        [InlineData("SSY", true, false, 1, 2)]   // busy skips retry without using an attempt
        [InlineData("FFF", false, false, 3, 0)]
        [InlineData("FY", true, false, 2, 0)]
        public async Task Startup_sync_retries_until_it_succeeds_or_runs_out_of_attempts(
            string outcomes, bool synced, bool aborted, int attempts, int busySkips)
        {
            var next = 0;
            var waits = new List<TimeSpan>();
            // The wait function only records its delay, and one wait is expected per outcome,
            // skipped rounds included. "SSY" makes three rounds but counts only Y as an attempt.
            // "FFF" uses all three attempts and ends neither synced nor aborted.
            var result = await AxioForceNativeWrapper.RunStartupSyncAsync(
                [TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3)],
                (delay, _) => { waits.Add(delay); return Task.CompletedTask; },
                () => true,
                () => outcomes[next++] switch
                {
                    'S' => ClockSyncRoundOutcome.Skipped,
                    'F' => ClockSyncRoundOutcome.Failed,
                    _ => ClockSyncRoundOutcome.Succeeded,
                },
                CancellationToken.None);

            Assert.Equal((synced, aborted, attempts, busySkips), (result.Synced, result.Aborted, result.Attempts, result.BusySkips));
            Assert.Equal(outcomes.Length, waits.Count);
        }

        [Fact]
        public async Task Startup_sync_stops_when_the_plate_stops()
        {
            // The running check returns false, so the loop ends aborted before any attempt; the
            // attempt function throws if it is ever called.
            var result = await AxioForceNativeWrapper.RunStartupSyncAsync(
                [TimeSpan.FromSeconds(1)], (_, _) => Task.CompletedTask, () => false,
                () => throw new InvalidOperationException("no attempt for a stopped plate"), CancellationToken.None);

            Assert.True(result.Aborted);
            Assert.Equal(0, result.Attempts);
        }
    }

}
