/*
 * Tests the guarded creation of launch monitors and the clean-up of values read from monitor
 * messages. HardwareSystemLaunchMonitorLoader.TryCreate runs a factory. When the factory fails in
 * a way these tests class as a library load failure, it returns an
 * UnavailableHardwareSystemLaunchMonitor for the same monitor types. Any other failure leaves the
 * call as the same exception. The unavailable monitor lists no devices, gives no address or
 * receiver, and reports itself unavailable. LaunchMonitorDataSanitizer turns unreadable counts
 * into zero and marker floats into no value.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core
{
    public class LaunchMonitorTests
    {
        /// <summary>
        /// The types that an unavailable monitor must carry over unchanged, both to itself and to
        /// its connectivity service.
        /// </summary>
        private static readonly LaunchMonitorTypeEnum[] Supported = [LaunchMonitorTypeEnum.SkyTrak];

        /// <summary>
        /// The FileNotFoundException and TypeInitializationException cases differ from those in
        /// OtherFailures only in the named file or the inner exception, so the exception type alone
        /// does not decide.
        /// </summary>
        public static TheoryData<Exception> SdkLoadFailures => new()
        {
            new DllNotFoundException("vendor.dll"),
            new BadImageFormatException("bad image"),
            new FileNotFoundException("missing", "Vendor.Sdk.dll"),
            new FileLoadException("cannot load", "Vendor.Sdk, Version=1.0.0.0, Culture=neutral"),
            new TypeInitializationException("Vendor.Sdk.Api", new DllNotFoundException("vendor.dll")),
        };

        public static TheoryData<Exception> OtherFailures => new()
        {
            new InvalidOperationException("not an SDK problem"),
            new FileNotFoundException("missing", "monitor-settings.json"),
            new TypeInitializationException("Vendor.Sdk.Api", new InvalidOperationException()),
        };

        [Fact]
        public void A_monitor_that_loads_is_returned_as_made()
        {
            // Any ready monitor can serve as the factory's product; it is built directly, so its
            // own error plays no part.
            using var made = new UnavailableHardwareSystemLaunchMonitor("Made", new Exception("placeholder"), Supported);

            // Same instance: TryCreate returns the factory's result and wraps nothing.
            Assert.Same(made, HardwareSystemLaunchMonitorLoader.TryCreate("SkyTrak", () => made, Supported));
        }

        [Theory]
        [MemberData(nameof(SdkLoadFailures))]
        public void An_sdk_that_fails_to_load_gives_an_unavailable_monitor_of_the_same_types(Exception failure)
        {
            var monitor = HardwareSystemLaunchMonitorLoader.TryCreate<IHardwareSystemLaunchMonitor>(
                "SkyTrak", () => throw failure, Supported);

            var unavailable = Assert.IsType<UnavailableHardwareSystemLaunchMonitor>(monitor);
            Assert.Equal(Supported, unavailable.Types);
            Assert.Equal(Supported, unavailable.ConnectivityService.Types);
            // The error starts with the name passed to TryCreate, then the exception's type name
            // in parentheses, then more text.
            Assert.StartsWith($"SkyTrak could not be loaded ({failure.GetType().Name}): ", unavailable.Initializer.Error);
            // The unavailable monitor's initializer answers false instead of throwing.
            Assert.False(unavailable.Initializer.Initialize());
            unavailable.Dispose();
        }

        [Theory]
        [MemberData(nameof(OtherFailures))]
        public void Other_failures_are_not_taken_for_a_missing_sdk(Exception failure)
        {
            // ThrowsAny hands back what was thrown, and Same proves it left TryCreate unwrapped.
            Assert.Same(failure, Assert.ThrowsAny<Exception>(() =>
                HardwareSystemLaunchMonitorLoader.TryCreate<IHardwareSystemLaunchMonitor>("SkyTrak", () => throw failure, Supported)));
        }

        [Fact]
        public void An_unavailable_monitor_finds_nothing_and_never_becomes_available()
        {
            using var monitor = new UnavailableHardwareSystemLaunchMonitor("SkyTrak", new DllNotFoundException(), Supported);
            var id = new LaunchMonitorIdentifier("skytrak-1", LaunchMonitorTypeEnum.SkyTrak);
            var availability = new List<bool>();

            monitor.StartInitialization();
            // Subscribing and disposing at once keeps only the value given at subscription, taken
            // after StartInitialization; it stays false.
            using (monitor.IsAvailable.Subscribe(availability.Add)) { }

            Assert.Empty(monitor.ConnectivityService.Devices.Items);
            Assert.Null(monitor.ConnectivityService.TryGetAddress(id));
            Assert.Null(monitor.ReceiverFactory.TryCreateReceiver(id));
            Assert.Equal(new[] { false }, availability);
        }

        [Theory]
        [InlineData("1234", 1234u)]
        [InlineData(" 7 ", 7u)]
        [InlineData("-1", 0u)]
        [InlineData("4294967296", 0u)]
        [InlineData("12.5", 0u)]
        [InlineData("", 0u)]
        [InlineData(null, 0u)]
        public void Unreadable_counts_in_a_message_read_as_zero(string text, uint expected)
        {
            // Surrounding spaces are accepted. A sign, a fraction, an empty string, null and
            // 4294967296 (one past uint.MaxValue) all give 0 rather than an exception.
            Assert.Equal(expected, LaunchMonitorDataSanitizer.ParseOrZero(text));
        }

        [Theory]
        [InlineData(float.MaxValue, null)]
        [InlineData(float.NaN, null)]
        [InlineData(0f, 0.0)]
        [InlineData(-12.5f, -12.5)]
        [InlineData(float.PositiveInfinity, double.PositiveInfinity)]
        public void Marker_values_in_a_message_mean_no_measurement(float value, double? expected)
        {
            Assert.Equal(expected, LaunchMonitorDataSanitizer.Sanitize(value));
            // (double)float.MaxValue is not double.MaxValue, so the double overload is given its
            // own maximum as the marker. Infinity and ordinary values, zero included, pass
            // through.
            Assert.Equal(expected, LaunchMonitorDataSanitizer.Sanitize(value == float.MaxValue ? double.MaxValue : (double)value));
        }
    }
}
