using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera.Discovery;

/// <summary>
/// Utilities for local network discovery and IP address detection.
/// </summary>
public static class LocalNetworkInfo
{
    /// <summary>
    /// Gets all local IPv4 addresses that are suitable for network communication.
    /// Excludes loopback, link-local, and virtual adapter addresses.
    /// </summary>
    /// <returns>Collection of IPv4 addresses suitable for LAN communication.</returns>
    public static IEnumerable<IPAddress> GetLocalIPAddresses()
    {
        // Addresses are yielded lazily, so each enumeration queries the interfaces again.
        foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            // Skip interfaces that are down
            if (networkInterface.OperationalStatus != OperationalStatus.Up)
                continue;

            // Skip loopback interfaces
            if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                continue;

            // Only Ethernet and WiFi interfaces
            if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                continue;

            // Skip interfaces without a default gateway (typically virtual adapters)
            var properties = networkInterface.GetIPProperties();
            // An interface with no gateway at all also passes All as true and is skipped, so a LAN
            // with no router yields no address from it.
            if (properties.GatewayAddresses.All(g => g.Address.Equals(IPAddress.None) || g.Address.Equals(IPAddress.Any)))
                continue;

            // An interface can contribute several IPv4 addresses; all of them are returned.
            foreach (var address in properties.UnicastAddresses)
            {
                // Only IPv4
                if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                    continue;

                // Skip link-local addresses (169.254.x.x)
                if (IsLinkLocal(address.Address))
                    continue;

                // Only IPv4 addresses that are not 169.254.x.x reach this point.
                yield return address.Address;
            }
        }
    }

    /// <summary>
    /// Gets the primary local IPv4 address - the one that would be used for outbound connections.
    /// </summary>
    /// <returns>Primary IPv4 address, or null if no suitable address found.</returns>
    public static IPAddress? GetPrimaryIPv4()
    {
        // Materialised once so the routed address can be checked against it and reused as the
        // fallback.
        var addresses = GetLocalIPAddresses().ToList();

        // Try to find the address that would be used for external routing
        try
        {
            // Connecting a UDP socket sends nothing; it only makes the OS choose a route and bind
            // the local address it would use.
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect("8.8.8.8", 65530); // Google DNS, but no actual packets sent (UDP)
            // LocalEndPoint is set after Connect, so the null-forgiving access holds here.
            var endPoint = (IPEndPoint)socket.LocalEndPoint!;
            var routedAddress = endPoint.Address;

            // Verify this address is actually in our list
            if (addresses.Contains(routedAddress))
            {
                // Returned only if it also passed the interface filters, so a routed address on a
                // virtual or gateway-less adapter is not returned by this branch.
                return routedAddress;
            }

            // Routing socket returned an unexpected address - fall back to enumerated list
            Log.Video.Debug("Routing socket resolved an address outside the vetted local IPv4 set, falling back to interface enumeration");
        }
        catch (SocketException ex)
        {
            // Network not reachable, fall back to first available address
            Log.Video.Debug(ex, @"Failed to resolve primary IPv4 via routing lookup, falling back to interface enumeration");
        }

        // Fall back to first available address
        return addresses.FirstOrDefault();
    }

    /// <summary>
    /// Checks if an address is a link-local address (169.254.x.x).
    /// </summary>
    private static bool IsLinkLocal(IPAddress address)
    {
        // Callers pass IPv4 only, so the array has four bytes and indexes 0 and 1 exist.
        var bytes = address.GetAddressBytes();
        return bytes[0] == 169 && bytes[1] == 254;
    }
}
