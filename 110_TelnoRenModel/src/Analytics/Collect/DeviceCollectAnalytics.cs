/*
 * Reports device details to Firebase as user properties under the current user id: app version, a
 * readable operating system name and the installed UI culture's English name. The OS name comes
 * from a helper that turns the version number into a Windows 10 or Windows 11 label where it can.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using Firebase.Analytics.Dotnet.Sdk;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analytics.Collect
{
    public sealed class DeviceCollectAnalytics : IDeviceCollectAnalytics
    {
        private readonly IFirebaseAnalytics _firebaseAnalytics;
        private readonly UserInfoHelper _userInfoHelper;
        private readonly GeneralSettings _settings;

        public DeviceCollectAnalytics(
            [NotNull] IFirebaseAnalytics firebaseAnalytics,
            [NotNull] GeneralSettings settings,
            [NotNull] UserInfoHelper userInfoHelper)
        {
            _firebaseAnalytics = firebaseAnalytics;
            _userInfoHelper = userInfoHelper;
            _settings = settings;
        }

        /// <summary>
        /// Collects information about the user's device.
        /// </summary>
        public Task CollectInfoAsync()
        {

            return _firebaseAnalytics.CollectSafeAsync("device info", analytics =>
            {
                // The user id is derived from the configured ObvaNex username at call time, so a
                // changed username affects the next report.
                return analytics.AddUserProperties(_userInfoHelper.GetCurrentUserId(_settings.ObvaNexUsername), details =>
                {
                    details
                        .With("device_app_version", ProductInformation.FormattedVersion)
                        .With("device_operating_system", GetOperatingSystemName())
                        .With("device_language", CultureInfo.InstalledUICulture.EnglishName);
                }).CollectAsync();
            });
        }

        /// <summary>
        /// Gets the name of the user's operating system from a version number.
        /// </summary>
        private static string GetOperatingSystemName()
        {
            var majorVersion = OSVersionExtension.OSVersion.MajorVersion;
            var buildNumber = OSVersionExtension.OSVersion.BuildNumber;
            var isServer = OSVersionExtension.OSVersion.IsServer;

            // Windows 10 is 10.0.* and Windows 11 is 10.0.22000+
            // So we use our major version and build number to differentiate between the two
            if (majorVersion == 10 && !isServer)
            {
                // For example, build 22631 gives "Windows 11 " plus the display version, while
                // build 19045 gives "Windows 10 " plus it. Server editions with major version 10
                // skip this branch entirely.
                if (buildNumber >= 22000)
                {
                    return $"Windows 11 {OSVersionExtension.OSVersion.MajorVersion10Properties().DisplayVersion}";
                }
            
                return $"Windows 10 {OSVersionExtension.OSVersion.MajorVersion10Properties().DisplayVersion}";
            }
            
            // Every other major version, and any server edition, falls back to the helper's
            // operating system value as text.
            return OSVersionExtension.OSVersion.GetOperatingSystem().ToString();
        }
    }
}
