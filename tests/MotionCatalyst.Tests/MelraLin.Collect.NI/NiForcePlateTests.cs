/*
 * Checks the DAQ force-plate code without hardware: the streamer factory's checks on a plate's
 * modules, the connectivity service's addresses, and the streamer's conversion of a read batch to
 * system time. Test doubles replace the USB device model, the precision clock and the connectivity
 * service. Factory wires them up with hardware settings that may hold one configured plate. The
 * tests reach the serial-count check, the missing address and the missing DAQ modules in turn.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.NI;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Time;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using NationalInstruments;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using Xunit;
using UsbDeviceInfo = MelraLin.Win32.SystemEnvironment.DeviceInfo;

namespace MotionCatalyst.Tests.Collect.NI
{
    // Here no NI-DAQmx driver is installed: the DAQmx stand-in lists no device, as the real driver does with nothing plugged in.
    public class NiForcePlateTests
    {
        static NiForcePlateTests()
        {
            // The streamer and the connectivity service log through the Collect logger; a plain one keeps it off the registry fallback.
            var dir = new DirectoryInfo(Path.GetTempPath());
            // The same temp directory serves as both directory arguments.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        private sealed class NoUsbDevices : IWindowsDeviceModel
        {
            /// <summary>
            /// Registration does nothing and hands back an empty disposable, so no device event
            /// ever arrives.
            /// </summary>
            public IDisposable AddDeviceCallback(DeviceClassInfo deviceClass, Action<UsbDeviceInfo, DeviceEventTypeEnum> callback,
                Func<UsbDeviceInfo, bool> filter = null) => Disposable.Empty;

            /// <summary>
            /// Observable.Never neither emits nor completes, so the device list stays empty.
            /// </summary>
            public IObservable<IChangeSet<UsbDeviceInfo>> CreateDeviceChangeSet(DeviceClassInfo deviceClass,
                Func<UsbDeviceInfo, bool> filter = null) => Observable.Never<IChangeSet<UsbDeviceInfo>>();

            public void Dispose() { }
        }

        private sealed class ClockFactory : IPrecisionClockFactory
        {
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
            /// <summary>
            /// Throws if asked for a clock, so a test that gets as far as creating one fails
            /// loudly.
            /// </summary>
            public IPrecisionClock CreateClock(bool highPrecision) => throw new InvalidOperationException("No clock is read in these tests.");
            public void Dispose() { }
        }

        /// <summary>Connectivity that reaches every plate it is asked for, or none.</summary>
        private sealed class Connectivity : IForcePlateConnectivityService
        {
            private readonly bool _reachable;

            public Connectivity(bool reachable) => _reachable = reachable;

            /// <summary>
            /// This list stays empty. Only TryGetAddress differs between the reachable and
            /// unreachable modes.
            /// </summary>
            public IObservableList<ForcePlateIdentifier> Devices { get; } = new SourceList<ForcePlateIdentifier>();
            public ForcePlateDeviceType[] Types => [ForcePlateDeviceType.NI9237];

            /// <summary>
            /// The address reuses the identifier's serial string, and null stands for a plate that
            /// can't be reached.
            /// </summary>
            public ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier) =>
                _reachable ? new ForcePlateAddress(identifier.Identifier, ForcePlateDeviceType.NI9237) : null;

            public void Dispose() { }
        }

        /// <summary>
        /// The identifier is the comma-separated serials of the plate's DAQ modules.
        /// </summary>
        private static ForcePlateIdentifier Plate(string serials) => new(serials, ForcePlateDeviceType.NI9237);

        private static ForcePlateStreamerFactoryNI Factory(bool reachable, ForcePlateIdentifier configured = null)
        {
            var hardware = new HardwareSettings();
            // Adding the plate to the hardware settings makes it a configured plate.
            if (configured != null)
                hardware.ForcePlates.Add(new ForcePlateDeviceSettings(configured));
            return new ForcePlateStreamerFactoryNI(hardware, new ClockFactory(), new Connectivity(reachable));
        }

        [Theory]
        [InlineData("1001")]            // one module: no horizontal device
        [InlineData("1001,1002,1003")]  // three modules
        public void A_plate_is_two_DAQ_modules_one_vertical_and_one_horizontal(string serials)
        {
            // Reachability is granted, so the refusal comes from the serial count alone.
            var error = Assert.Throws<ArgumentException>(() => Factory(reachable: true).TryCreateStreamer(Plate(serials)));

            Assert.Contains("Expected exactly two", error.Message);
        }

        [Fact]
        public void A_plate_without_an_address_gets_no_streamer()
        {
            // Two serials pass the count check. With no address the factory returns null instead
            // of throwing.
            Assert.Null(Factory(reachable: false).TryCreateStreamer(Plate("1001,1002")));
        }

        [Fact]
        public void A_streamer_is_refused_when_the_DAQ_system_does_not_list_both_modules()
        {
            var plate = Plate("1001,1002");

            // Address and configuration are both in place, so what is missing is the modules on
            // the DAQ system, which lists none here.
            var error = Assert.Throws<InvalidOperationException>(() => Factory(reachable: true, configured: plate).TryCreateStreamer(plate));

            Assert.StartsWith("Not enough NI DAQ-mx devices found", error.Message);
        }

        [Theory]
        [InlineData("1001")]       // one serial cannot describe a two-module plate
        [InlineData("1001,1002")]  // both serials well formed, but the modules are not plugged in
        public void A_plate_has_an_address_only_while_both_modules_are_connected(string serials)
        {
            // The real connectivity service, fed a device model that never reports a USB device.
            using var service = new HardwareSystemConnectivityServiceNI(new NoUsbDevices());

            Assert.Null(service.TryGetAddress(Plate(serials)));
        }

        // The streamer reads its samples only from a DAQ task, which needs a device; its conversion of a read batch is
        // therefore driven directly.
        private static List<TimeSample<UnitsNet.Force>> ToSystemTime(IEnumerable<AnalogWaveformSample<double>> samples,
            DateTime latest, TimeSpan systemTimeAfterRead, TimeSpan delay)
        {
            // The method is found by its private name. After a rename GetMethod returns null, and
            // the Invoke call below fails with a NullReferenceException.
            var convert = typeof(ForcePlateStreamerNI).GetMethod("ConvertNiSamplesToTimeSamplesInSystemTime",
                BindingFlags.NonPublic | BindingFlags.Static)!;
            // If the method itself throws, Invoke wraps that exception in a
            // TargetInvocationException.
            return (List<TimeSample<UnitsNet.Force>>)convert.Invoke(null, [samples, latest, systemTimeAfterRead, delay])!;
        }

        [Fact]
        public void A_read_batch_is_placed_on_the_system_clock_by_its_newest_sample_less_the_delay_in_kilograms_force()
        {
            // Only the offsets from this newest timestamp matter.
            var newest = new DateTime(2024, 5, 1, 12, 0, 0);
            var samples = new[]
            {
                new AnalogWaveformSample<double>(newest.AddMilliseconds(-5), 12.5),
                new AnalogWaveformSample<double>(newest.AddMilliseconds(-0.5), -0.25),
                new AnalogWaveformSample<double>(newest, 80),
            };

            // Each sample lands at 1000 − 20 − (newest − its time) ms, which gives 975, 979.5 and
            // 980.
            var result = ToSystemTime(samples, newest, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(20));

            Assert.Equal(new[] { 975.0, 979.5, 980.0 }, result.Select(s => s.Time.TotalMilliseconds));
            // Input values are read as kilograms-force. Rounding to nine places keeps small
            // floating-point differences from failing the equality.
            Assert.Equal(new[] { 12.5, -0.25, 80.0 }, result.Select(s => Math.Round(s.Data.KilogramsForce, 9)));
        }
    }
}
