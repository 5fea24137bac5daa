/*
 * Drives LicenseTimeHelperTimeServers against an in-memory registry: UpdateVerifiedTime stores a
 * verified time, and GetSmartTime reads it back and compares it with the system clock.
 * InMemoryRegistry answers only the LastVerifiedTime getter and throws for anything else, so a
 * test fails if the helper touches another registry value.
 */
using System.Reflection;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using Xunit;

namespace MotionCatalyst.Tests.Licensing
{
    // LicenseTimeHelperTimeServers: the last verified time is kept (encrypted) in the registry value LastVerifiedTime; a
    // system clock more than 48 hours behind it counts as set back. No time server is asked here.
    public class LicenseTimeCheckTests
    {
        public LicenseTimeCheckTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// One day ahead of the clock is within the 48-hour allowance, so the clock counts as
        /// correct; three days is 72 hours, beyond it.
        /// </summary>
        [Theory]
        [InlineData(1, true)]
        [InlineData(3, false)]
        public void A_clock_more_than_two_days_behind_the_last_verified_time_is_not_correct(int verifiedDaysAhead, bool clockCorrect)
        {
            var registry = InMemoryRegistry.Create();
            var timeHelper = new LicenseTimeHelperTimeServers(registry);
            var verified = DateTime.UtcNow.AddDays(verifiedDaysAhead);

            timeHelper.UpdateVerifiedTime(verified);
            var smartTime = timeHelper.GetSmartTime();

            Assert.Equal(clockCorrect, smartTime.IsSystemClockCorrect);
            // Exact equality means the stored form loses no ticks of the verified time on the way
            // back.
            Assert.Equal(verified, smartTime.SavedTime);
            // Stored encrypted, not as the plain file time.
            Assert.DoesNotContain(verified.ToFileTimeUtc().ToString(), ((InMemoryRegistry)(object)registry).LastVerifiedTime.TryGetValue());
        }

        [Fact]
        public void A_stored_time_that_cannot_be_read_is_ignored()
        {
            var registry = InMemoryRegistry.Create();
            // A plain file-time string, not the encrypted form UpdateVerifiedTime writes, so the
            // helper must act as if no time were saved, even though this one lies 10 days ahead.
            registry.LastVerifiedTime.SetValue(DateTime.UtcNow.AddDays(10).ToFileTimeUtc().ToString());

            var smartTime = new LicenseTimeHelperTimeServers(registry).GetSmartTime();

            Assert.Null(smartTime.SavedTime);
            Assert.True(smartTime.IsSystemClockCorrect);
        }

        // Only LastVerifiedTime is used by the time helper.
        public class InMemoryRegistry : DispatchProxy
        {
            public readonly MemoryValue LastVerifiedTime = new();

            public static IAppRegistryService Create() => DispatchProxy.Create<IAppRegistryService, InMemoryRegistry>();

            /// <summary>
            /// Property reads arrive as calls to their get_ accessor methods, so matching
            /// get_LastVerifiedTime is how the proxy serves that one property.
            /// </summary>
            protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
                targetMethod?.Name == "get_LastVerifiedTime"
                    ? LastVerifiedTime
                    : throw new InvalidOperationException($"{targetMethod?.Name} is not used by the time helper.");
        }

        public sealed class MemoryValue : IAppRegistryValue
        {
            private string? _value;
            public string GetValue() => _value ?? throw new KeyNotFoundException();
            /// <summary>
            /// Returns null when nothing is stored, where GetValue throws KeyNotFoundException.
            /// </summary>
            public string TryGetValue() => _value!;
            public void DeleteValue() => _value = null;
            public void SetValue(string value, bool useRegFileToElevatePermissions = false) => _value = value;
            public bool TryDeleteValue() { _value = null; return true; }
            public bool TrySetValue(string value, bool useRegFileToElevatePermissions = false) { _value = value; return true; }
        }
    }
}
