using System;

namespace TelnoRen.Installer.CustomActions
{
    /// <summary>
    /// Windows Firewall: lets a program accept incoming connections by putting it on the
    /// authorized-applications list of the current firewall profile (HNetCfg.FwMgr).
    /// </summary>
    public sealed class FirewallHelper
    {
        // NET_FW_SCOPE_ALL: connections from any address; NET_FW_IP_VERSION_ANY: IPv4 and IPv6.
        private const int ScopeAll = 0;
        private const int IpVersionAny = 2;

        public static FirewallHelper Instance { get; } = new FirewallHelper();

        private FirewallHelper()
        {
        }

        /// <summary>
        /// Authorizes the program at <paramref name="applicationFullPath"/> under the name
        /// <paramref name="appName"/>; an entry for the same program is replaced. Throws when the
        /// firewall cannot be reached or the caller may not change it.
        /// </summary>
        public void GrantAuthorization ( string applicationFullPath, string appName )
        {
            dynamic manager = CreateComObject( "HNetCfg.FwMgr" );
            dynamic application = CreateComObject( "HNetCfg.FwAuthorizedApplication" );
            application.ProcessImageFileName = applicationFullPath;
            application.Name = appName;
            application.Scope = ScopeAll;
            application.IpVersion = IpVersionAny;
            application.Enabled = true;
            manager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add( application );
        }

        private static object CreateComObject ( string progId )
        {
            Type type = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID( progId, false ) : null;
            if ( type == null )
            {
                throw new PlatformNotSupportedException( "The Windows Firewall (" + progId + ") is not available." );
            }
            return Activator.CreateInstance( type );
        }
    }
}
