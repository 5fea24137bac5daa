using System.Reflection;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Infralution;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Utilities.Network;
using Xunit;

namespace MotionCatalyst.Tests.Licensing
{
    // The licence gate (LicenseService.IsValid) on a licence package that each test writes through LicenseDiskPackage,
    // as install-license and the online check do. The key in the package is one the program's key data refuses, so
    // every case ends in "not valid"; OnlineValidationRequired and the stored offline-start count show which check
    // refused it. The licence server is not here: its stand-in below always fails to answer.
    public sealed class LicenseGateTests : IDisposable
    {
        private const string MachineId = "TEST-MACHINE-1";

        // Well-formed (hex groups) but signed by no key the program knows.
        private static readonly string UnknownKey =
            string.Join("-", Enumerable.Range(0, 70).Select(i => i == 5 ? "7777" : "0A1B"));

        private readonly ApplicationPaths _paths = ApplicationPaths.FromTempDir("LicenseGateTests", createDirectories: true);

        public LicenseGateTests()
        {
            // LicenseService logs through the Licensing logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        public void Dispose() => _paths.Dispose();

        private void WritePackage(Action<LicenseDiskPackage>? change = null)
        {
            var now = DateTime.UtcNow;
            using var package = new LicenseDiskPackage(_paths);
            package.LicenseKey = UnknownKey;
            // The state a successful online check leaves behind (LicenseService.UpdateLastSuccessfulOnlineCheck).
            package.SetValue(LicenseDiskPackage.Keys.LastSuccessfulOnlineCheck, now.AddDays(-1).ToString("O"));
            package.SetValue(LicenseDiskPackage.Keys.LastUsageTimestamp, now.AddDays(-1).ToString("O"));
            package.SetValue(LicenseDiskPackage.Keys.ResponseTimestamp, now.AddDays(-1).ToString("O"));
            package.SetValue(LicenseDiskPackage.Keys.LastOfflineUsageTimestamp, now.AddDays(-1).ToString("O"));
            package.SetValue(LicenseDiskPackage.Keys.MachineId, MachineId);
            package.SetValue(LicenseDiskPackage.Keys.RemainingOfflineUsages, LicenseConstants.MaxOfflineUsages.ToString());
            change?.Invoke(package);
        }

        private string? StoredValue(string key)
        {
            using var package = new LicenseDiskPackage(_paths);
            return package.GetValue(key);
        }

        private LicenseService CreateService() =>
            new LicenseService(_paths, false, MotionCatalystLicense.LicenseProducts.TelnoRenCore, new TimeHelper(),
                               Unused<ISettingsModel>(), Unused<IActivityFlagsModel>(), new RefusingLicenseServer(),
                               new MachineIdService(), new NoInternet());

        [Fact]
        public void An_unknown_key_is_refused_even_when_the_offline_checks_pass()
        {
            WritePackage();

            using var service = CreateService();

            Assert.Equal(MotionCatalystLicense.LicenseType.None, service.LicenseInformation.Type);
            Assert.False(service.IsValid());
            // The offline checks passed (one offline start was spent); the key stopped it.
            Assert.False(service.OnlineValidationRequired);
            Assert.Equal((LicenseConstants.MaxOfflineUsages - 1).ToString(), StoredValue(LicenseDiskPackage.Keys.RemainingOfflineUsages));
            Assert.NotEqual(LicenseInfoStatesEnum.NoWarning, LicenseService.GetLicenseState(service));
        }

        [Fact]
        public void Installing_an_unknown_key_is_refused_and_leaves_the_package_without_a_key()
        {
            using var service = CreateService();

            Assert.False(service.VerifyAndInstallLicenseKey(UnknownKey));
            using (var package = new LicenseDiskPackage(_paths))
            {
                Assert.Null(package.LicenseKey);
            }
            Assert.False(service.IsValid());
        }

        public static TheoryData<string, string, string> OfflineRefusals => new()
        {
            // No offline starts left.
            { "offline starts used up", LicenseDiskPackage.Keys.RemainingOfflineUsages, "0" },
            // Last online check more than 14 days ago.
            { "stale online check", LicenseDiskPackage.Keys.LastSuccessfulOnlineCheck, DateTime.UtcNow.AddDays(-15).ToString("O") },
            // The last offline start lies after now: the clock was set back.
            { "clock set back", LicenseDiskPackage.Keys.LastOfflineUsageTimestamp, DateTime.UtcNow.AddDays(3).ToString("O") },
            // The stored state belongs to another computer.
            { "machine mismatch", LicenseDiskPackage.Keys.MachineId, "OTHER-MACHINE" },
        };

        [Theory]
        [MemberData(nameof(OfflineRefusals))]
        public void The_offline_checks_refuse_and_spend_no_offline_start(string _, string key, string value)
        {
            WritePackage(package => package.SetValue(key, value));
            var remainingBefore = StoredValue(LicenseDiskPackage.Keys.RemainingOfflineUsages);

            using var service = CreateService();

            Assert.False(service.IsValid());
            Assert.True(service.OnlineValidationRequired);
            Assert.Equal(remainingBefore, StoredValue(LicenseDiskPackage.Keys.RemainingOfflineUsages));
        }

        // --- what LicenseService is handed ---

        // The system clock as it is; no time servers are asked here.
        private sealed class TimeHelper : ILicenseTimeHelper
        {
            public SmartTime GetSmartTime() => new SmartTime(true, DateTime.UtcNow, null);
            public void UpdateFromSntpServersAsync() { }
            public void UpdateVerifiedTime(DateTime value) { }
        }

        // Stand-in for the licence server, which is not here: it never answers.
        private sealed class RefusingLicenseServer : IRemoteLicenseService
        {
            public Task<ValidateLicenseRemoteResult> ValidateLicenseRemote(EncryptedLicense license, bool includeBetaVersions) =>
                throw new FailedToGetRemoteLicenseResponseException("No licence server here.");
        }

        private sealed class MachineIdService : IUniqueMachineIDService
        {
            public string UniqueMachineIdentifier => MachineId;
            public string UniqueMachineIdentifierRaw => MachineId;
        }

        private sealed class NoInternet : INetworkConnectivity
        {
            public bool IsConnectedToInternet() => false;
        }

        // Settings and activity flags are only used after a key was accepted, which none is here.
        private static T Unused<T>() where T : class => DispatchProxy.Create<T, UnusedProxy>();

        public class UnusedProxy : DispatchProxy
        {
            protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
                throw new InvalidOperationException($"{targetMethod?.Name} is not used by these tests.");
        }
    }
}
