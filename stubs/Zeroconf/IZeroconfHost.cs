// Stand-in for the Zeroconf library (mDNS/DNS-SD service discovery): a host that answered a
// browse, with the service instances it offers.
using System.Collections.Generic;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        /// <summary>
        /// The first label of the service instance name, e.g. "kit-1234".
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The host's IPv4 address as text.
        /// </summary>
        string IPAddress { get; }

        /// <summary>
        /// The service instances of this host, by full instance name.
        /// </summary>
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    /// <summary>
    /// One advertised service instance of a host.
    /// </summary>
    public interface IService
    {
    }
}
