using DynamicData;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MotionCatalyst.Logging;
using MotionCatalyst.Tests.TelnoRenViewModel;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using Xunit;

namespace MotionCatalyst.Tests.Collect
{
    /// <summary>
    /// Zeroing the sensor plate: which devices are calibrated, and how their outcomes become the
    /// plate's result or the exception the caller reacts to.
    /// </summary>
    public class SensorPlateCalibrationTests
    {
        public SensorPlateCalibrationTests()
        {
            // Calibration logs through the Collect logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Every fake device reports through a pressure-pad result, so a test can cast a result
        /// back and read the device id from it.
        /// </summary>
        private static ICalibrationResult Result(string pad, ZeroSetResultType type) =>
            new CalibrationResultPressurePad(new PressurePadIdentifier(pad, PressurePadDeviceType.BrisaVo), type, null);

        /// <summary>One device: the task it hands out runs the given outcome and counts its runs.</summary>
        private sealed class Device(string id, CalibrationStrategy strategy, Func<Task<ICalibrationResult>> run) : IDeviceCalibrationTaskFactory
        {
            /// <summary>
            /// Counts how often the handed-out task ran. It stays 0 when the aggregator stops
            /// before starting any device.
            /// </summary>
            public int Runs;

            /// <summary>
            /// Builds a device whose task completes at once with the given outcome.
            /// </summary>
            public Device(string id, CalibrationStrategy strategy, ZeroSetResultType outcome)
                : this(id, strategy, () => Task.FromResult(Result(id, outcome)))
            {
            }

            /// <summary>
            /// The forced flag is ignored here, so the strategy fixed at construction alone tells
            /// the aggregator what this device asks for.
            /// </summary>
            public CalibrationTask GetCalibrationTask(bool forced) =>
                new(strategy, DeviceType.PressurePad, "BrisaVo", id, _ => { Runs++; return run(); });

            /// <summary>
            /// Throws, so a test fails if the aggregator calls a device's own zero-level run
            /// instead of running the task from GetCalibrationTask.
            /// </summary>
            public Task<CalibrateZeroLevelResult> CalibrateZeroLevelAsync(bool forced = false, CancellationToken ct = default) =>
                throw new NotSupportedException();
        }

        private static Task<CalibrateZeroLevelResult> Calibrate(bool forced, params Device[] devices)
        {
            // The aggregator takes an observable list, so the devices go through a SourceList
            // first.
            var list = new SourceList<IDeviceCalibrationTaskFactory>();
            list.AddRange(devices);
            return new DeviceCalibrationTaskFactoryAggregator(list.AsObservableList()).CalibrateZeroLevelAsync(forced);
        }

        [Fact]
        public async Task An_automatic_run_stops_before_any_device_when_one_device_needs_the_user_to_confirm_an_empty_plate()
        {
            var ok = new Device("A", CalibrationStrategy.PerformAutoCalibration, ZeroSetResultType.OK);
            var unknownLoad = new Device("B", CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration, ZeroSetResultType.OK);

            // This is an automatic run (forced false), and one device needs consent.
            var e = await Assert.ThrowsAsync<AutoAbortedUnableToDetectLoadException>(() => Calibrate(false, ok, unknownLoad));

            Assert.Equal(ForcedCalibrationUserConsentType.UnableToDetectLoad, e.ConsentType);
            // A device is named as "<group> <type> [<id>]".
            Assert.Equal(["PressurePad BrisaVo [B]"], e.DevicesNeedingConsent);
            // Neither device ran, not even the one that could have calibrated on its own.
            Assert.Equal(0, ok.Runs + unknownLoad.Runs);
        }

        [Fact]
        public async Task A_forced_run_calibrates_every_device_and_returns_the_results_in_device_order()
        {
            // A is delayed so that, if both ran at once, it would finish after B. The order
            // asserted below is the device order, not the completion order.
            var slow = new Device("A", CalibrationStrategy.PerformForcedCalibration, async () =>
            {
                await Task.Delay(50);
                return Result("A", ZeroSetResultType.OK);
            });
            var unknownLoad = new Device("B", CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration, ZeroSetResultType.OK);

            // A forced run lets the device that needs consent run, and its OK outcome counts as a
            // success.
            var result = await Calibrate(true, slow, unknownLoad);

            Assert.Equal(["A", "B"], result.Results.Select(r => ((CalibrationResultPressurePad)r).DeviceId.Identifier));
            Assert.All(result.Results, r => Assert.True(r.IsSuccess));
        }

        [Fact]
        public async Task A_plate_whose_devices_were_all_skipped_is_not_a_failure()
        {
            var result = await Calibrate(false,
                new Device("A", CalibrationStrategy.Skip, ZeroSetResultType.Skipped),
                new Device("B", CalibrationStrategy.Skip, ZeroSetResultType.Skipped));

            // No exception is thrown, and both skipped devices are still listed.
            Assert.Equal(2, result.Results.Count);
        }

        [Theory]
        [InlineData(ZeroSetResultType.FailedTareResidualExceedsTolerance, ZeroSetResultType.FailedLoadDetectedByConstraints, typeof(AutoAbortedLoadDetectedException))]
        [InlineData(ZeroSetResultType.FailedTareResidualExceedsTolerance, ZeroSetResultType.OK, typeof(TareResidualExceedsToleranceException))]
        [InlineData(ZeroSetResultType.Skipped, ZeroSetResultType.FailedTimedOutWaitingForData, typeof(CalibrationFailedException))]
        public async Task A_failed_device_fails_the_plate_and_a_detected_load_is_reported_before_a_tare_residual(
            ZeroSetResultType first, ZeroSetResultType second, Type expected)
        {
            // ThrowsAnyAsync because every expected type derives from CalibrationFailedException.
            // The exact type is checked below.
            var e = await Assert.ThrowsAnyAsync<CalibrationFailedException>(() => Calibrate(false,
                new Device("A", CalibrationStrategy.PerformAutoCalibration, first),
                new Device("B", CalibrationStrategy.PerformAutoCalibration, second)));

            Assert.Equal(expected, e.GetType());
            // The exception carries every device's result, the successful ones included.
            Assert.Equal(2, e.Results.Count);
        }

        [Fact]
        public async Task A_device_that_cannot_start_becomes_a_device_error_and_the_plate_fails_listing_every_device()
        {
            var e = await Assert.ThrowsAsync<CalibrationFailedException>(() => Calibrate(false,
                new Device("A", CalibrationStrategy.PerformAutoCalibration, ZeroSetResultType.OK),
                new Device("B", CalibrationStrategy.PerformAutoCalibration, () => throw new PressurePadNotInitializedException(new PressurePadIdentifier("B", PressurePadDeviceType.BrisaVo), "not open", null))));

            // A device whose task throws while starting keeps its place (index 1) as a
            // device-error result.
            var error = Assert.IsType<CalibrationResultDeviceError>(e.Results[1]);
            Assert.Equal(DeviceType.PressurePad, error.DeviceGroup);
            Assert.Equal(ZeroSetResultType.FailedDeviceError, error.ResultType);
            // The message names the device type and the result type of the failing device.
            Assert.Contains("BrisaVo", e.Message);
            Assert.Contains("FailedDeviceError", e.Message);
        }

        [Fact]
        public async Task A_calibration_failure_raised_by_a_device_reaches_the_caller_unchanged()
        {
            var loaded = new AutoAbortedLoadDetectedException(Result("A", ZeroSetResultType.FailedLoadDetectedByConstraints));

            var e = await Assert.ThrowsAsync<AutoAbortedLoadDetectedException>(() => Calibrate(false,
                new Device("A", CalibrationStrategy.PerformAutoCalibration, () => throw loaded)));

            // The same instance comes back, not a wrapper around it.
            Assert.Same(loaded, e);
        }

        /// <summary>A single-device factory built on the shared base, with a zero-set helper the test drives.</summary>
        private sealed class OnePadFactory : DeviceCalibrationTaskFactoryBase
        {
            public CalibrationStrategy Strategy = CalibrationStrategy.PerformAutoCalibration;
            public readonly PadZeroSetHelper Helper = new();
            /// <summary>
            /// The auto strategy hands this value to the helper, which records "stored 7".
            /// </summary>
            public int? StoredZeroLevel = 7;

            /// <summary>
            /// TrackedRun wraps the work. The last test shows IsCalibrating stays true until the
            /// work completes.
            /// </summary>
            public override CalibrationTask GetCalibrationTask(bool forced) =>
                new(Strategy, DeviceType.PressurePad, "BrisaVo", "A", TrackedRun(async ct =>
                {
                    // The strategy decides whether the helper is seeded with the stored level,
                    // started without one, or not called at all (see the theory below).
                    var info = await CalibrateDeviceAsync(Helper, StoredZeroLevel, Strategy, ct);
                    return Result("A", info.Type);
                }));
        }

        private sealed class PadZeroSetHelper : IZeroSetHelper<int?>
        {
            /// <summary>
            /// An empty string means neither Initialize method was called, which is asserted for
            /// Skip and for a run needing consent.
            /// </summary>
            public string Initialized = "";
            public ZeroSetResultType Outcome = ZeroSetResultType.OK;
            /// <summary>
            /// When set, the measurement waits until it is released, which keeps a run in progress.
            /// </summary>
            public TaskCompletionSource Release;

            public void Initialize(int? storedZeroLevel) => Initialized = "stored " + storedZeroLevel;
            public void InitializeWithoutInitialZeroLevel() => Initialized = "without stored level";

            public async Task<ZeroSetResult<int?>> PerformZeroLevelMeasurementAsync(CancellationToken ct = default)
            {
                if (Release != null) await Release.Task;
                return new ZeroSetResult<int?>(Outcome, 5);
            }

            public void Dispose()
            {
            }
        }

        [Theory]
        [InlineData(CalibrationStrategy.PerformAutoCalibration, "stored 7", ZeroSetResultType.OK)]
        [InlineData(CalibrationStrategy.PerformForcedCalibration, "without stored level", ZeroSetResultType.OK)]
        [InlineData(CalibrationStrategy.Skip, "", ZeroSetResultType.Skipped)]
        public async Task The_strategy_decides_whether_the_stored_zero_level_seeds_the_measurement_or_nothing_is_measured(
            CalibrationStrategy strategy, string initialized, ZeroSetResultType result)
        {
            var factory = new OnePadFactory { Strategy = strategy };

            // Only the forced strategy is run as forced.
            var outcome = await factory.CalibrateZeroLevelAsync(forced: strategy == CalibrationStrategy.PerformForcedCalibration);

            Assert.Equal(initialized, factory.Helper.Initialized);
            Assert.Equal(result, Assert.Single(outcome.Results).ResultType);
        }

        [Fact]
        public async Task A_single_device_needing_consent_is_named_and_its_tare_residual_has_its_own_exception()
        {
            var blocked = new OnePadFactory { Strategy = CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration };
            var e = await Assert.ThrowsAsync<AutoAbortedUnableToDetectLoadException>(() => blocked.CalibrateZeroLevelAsync());
            Assert.Equal(["PressurePad BrisaVo [A]"], e.DevicesNeedingConsent);
            // The run stopped before the helper was set up.
            Assert.Equal("", blocked.Helper.Initialized);

            var residual = new OnePadFactory();
            // The helper's residual outcome is turned into the single-device residual exception.
            residual.Helper.Outcome = ZeroSetResultType.FailedTareResidualExceedsTolerance;
            await Assert.ThrowsAsync<TareResidualExceedsToleranceException>(() => residual.CalibrateZeroLevelAsync());
        }

        [Fact]
        public async Task A_zero_set_the_user_starts_asks_before_zeroing_a_plate_whose_load_it_cannot_check()
        {
            var blocked = new OnePadFactory { Strategy = CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration };
            using var model = new HardwareDeviceCalibrationModel(Fake.Of<IHardwareDeviceCalibrate>(("CalibrationTaskFactory", blocked)),
                Fake.Of<IControlCaptureStateService>(), null);
            var asked = new List<ForcedCalibrationUserConsentType>();
            // The handler records what it was asked for and then denies.
            model.RequestsToCalibrate += args =>
            {
                asked.Add(args.ConsentType);
                args.DenyRequest(new RequestToCalibrateDenied("user", "something is on the plate"));
                return Task.CompletedTask;
            };

            var result = await model.CalibrateAsync();

            // A run the user starts asks with PlateNotEmpty, where the aggregator's automatic run
            // reports UnableToDetectLoad.
            Assert.Equal([ForcedCalibrationUserConsentType.PlateNotEmpty], asked);
            Assert.Equal(CalibrationEndedResult.DeniedByUser, result.Result);
            // After the denial, nothing was measured.
            Assert.Equal("", blocked.Helper.Initialized);
        }

        [Fact]
        public async Task The_factory_reports_calibrating_while_a_run_is_in_progress()
        {
            var factory = new OnePadFactory();
            // Set before starting, so the run stays pending until released.
            factory.Helper.Release = new TaskCompletionSource();
            // An idle factory hands out an already completed wait.
            Assert.True(factory.WhenNotCalibratingAsync().IsCompleted);

            // Deliberately not awaited.
            var run = factory.CalibrateZeroLevelAsync();
            var waiter = factory.WhenNotCalibratingAsync();

            Assert.True(factory.IsCalibrating);
            Assert.False(waiter.IsCompleted);
            factory.Helper.Release.SetResult();
            await run;
            // The timeout makes a waiter that never completes fail the test instead of hanging it.
            await waiter.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(factory.IsCalibrating);
        }
    }
}
