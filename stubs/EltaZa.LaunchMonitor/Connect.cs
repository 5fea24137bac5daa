// Stand-in for the EltaZa launch-monitor SDK: the entry point that signs in to the vendor's
// service and hands out devices. The vendor's sign-in service is not reachable from this stand-in,
// so a sign-in leaves the SDK unauthorized and there is no device to use.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EltaZa.LaunchMonitor
{
    public static class Connect
    {
        public static AuthorizationInfo Authorization { get; } = new AuthorizationInfo();

        /// <summary>
        /// Completes without signing in: <see cref="AuthorizationInfo.IsAuthorized"/> stays false
        /// and no claims are granted.
        /// </summary>
        public static Task Initialize(string accountId, string accountKey)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// No device is known by any name here, so this gives null.
        /// </summary>
        public static IDevice UseDevice(string name)
        {
            return null;
        }
    }

    public sealed class AuthorizationInfo
    {
        public bool IsAuthorized { get; internal set; }

        /// <summary>
        /// The claims of the signed-in account; null while not signed in.
        /// </summary>
        public IReadOnlyDictionary<string, string> Claims { get; internal set; }
    }
}
