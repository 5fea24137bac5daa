using System.Diagnostics;
using System.Runtime.InteropServices;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;

namespace MelraLin.Video.MobileCamera.Security;

/// <summary>
/// Helper class to manage Windows Firewall rules for MobileCamera
/// </summary>
public static class FirewallHelper
{
    private const int UdpProtocol = 17;
    private const int TcpProtocol = 6;
    /// <summary>
    /// COMException.HResult is an int, so the HRESULT is held in its signed form to compare
    /// directly.
    /// </summary>
    private const int AccessDenied = -2147024891; // E_ACCESSDENIED (0x80070005)

    /// <summary>
    /// Rules are found and removed only by these names. Renaming one leaves rules created under the
    /// old name in place, and RemoveAllRules no longer finds them.
    /// </summary>
    private static readonly string QuicRuleName = $"{ProductInformation.ProductName} Mobile Camera (QUIC)";
    private static readonly string UsbRuleName = $"{ProductInformation.ProductName} Mobile Camera (USB)";
    private static readonly string QuicFallbackRuleName = $"{ProductInformation.ProductName} Mobile Camera (QUIC fallback)";
    private static readonly string RuleGrouping = ProductInformation.ProductName;

    /// <summary>
    /// Gets or sets the store used to read, create, and delete firewall rules.
    /// </summary>
    /// <remarks>
    /// Primarily a test seam: production code leaves this null, which routes
    /// through the Windows Firewall COM API. Tests can assign a substitute
    /// to exercise rule management without modifying the host's real
    /// firewall policy or requiring administrator privileges.
    /// </remarks>
    internal static IFirewallRuleStore? StoreOverride { get; set; }

    /// <summary>
    /// Lazy creates the COM-backed store on first use only. A test that sets StoreOverride before
    /// any call never creates it.
    /// </summary>
    private static readonly Lazy<IFirewallRuleStore> DefaultStore = new(() => new ComFirewallRuleStore());

    /// <summary>
    /// StoreOverride is read on every access, so assigning or clearing it takes effect on the next
    /// call.
    /// </summary>
    private static IFirewallRuleStore Store => StoreOverride ?? DefaultStore.Value;

    /// <summary>
    /// Ensures both QUIC (UDP) and USB (TCP) firewall rules exist.
    /// </summary>
    public static void EnsureFirewallRulesExist(int quicPort, int usbPort)
    {
        // Each call catches its own failures and the results are discarded. A failed QUIC rule
        // does not stop the USB rule from being ensured.
        EnsureFirewallRuleExists(QuicRuleName, UdpProtocol, quicPort, "Allow inbound UDP connections for mobile camera streaming via QUIC");
        EnsureFirewallRuleExists(UsbRuleName, TcpProtocol, usbPort, "Allow inbound TCP connections for mobile camera streaming via USB");
    }

    /// <summary>
    /// Ensures the Windows Firewall allows inbound UDP traffic on the specified port for QUIC/MsQuic.
    /// This is required for QUIC to work.
    /// </summary>
    /// <param name="port">The port to allow (default: 8765)</param>
    /// <returns>True if the rule exists or was created successfully</returns>
    public static bool EnsureFirewallRuleExists(int port = 8765)
    {
        return EnsureFirewallRuleExists(QuicRuleName, UdpProtocol, port, "Allow inbound UDP connections for mobile camera streaming via QUIC");
    }

    /// <summary>
    /// Removes all firewall rules created by this application (both QUIC and USB).
    /// </summary>
    public static void RemoveAllRules()
    {
        // Each removal swallows its own failure, so all three names are attempted even when some
        // rules were never created.
        RemoveRule(QuicRuleName);
        RemoveRule(QuicFallbackRuleName);
        RemoveRule(UsbRuleName);
    }

    /// <summary>
    /// Ensures the QUIC fallback firewall rule exists for the given port.
    /// </summary>
    /// <param name="port">The port to allow</param>
    /// <returns>True if the rule exists or was created successfully</returns>
    public static bool EnsureFallbackRuleExists(int port)
    {
        return EnsureFirewallRuleExists(QuicFallbackRuleName, UdpProtocol, port, "Allow inbound UDP connections for mobile camera streaming via QUIC on a fallback port");
    }

    /// <summary>
    /// Checks whether a firewall rule with the given name exists.
    /// </summary>
    /// <param name="ruleName">The firewall rule name to check</param>
    /// <returns>True if the rule is found, false otherwise</returns>
    public static bool RuleExists(string ruleName)
    {
        try
        {
            // A null port list means the rule is absent. Any exception while reading is also
            // reported as absent.
            return Store.GetLocalPorts(ruleName) is not null;
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "Failed to check firewall rule existence");
            return false;
        }
    }

    /// <summary>
    /// Checks if the firewall rule exists (for backward compatibility)
    /// </summary>
    public static bool RuleExists(int port = 8765)
    {
        return RuleExists(QuicRuleName);
    }

    /// <summary>
    /// Removes the firewall rule (for backward compatibility)
    /// </summary>
    public static bool RemoveRule()
    {
        return RemoveRule(QuicRuleName);
    }

    /// <summary>
    /// Reads the local port(s) currently configured on an existing firewall rule.
    /// </summary>
    /// <remarks>
    /// Returns null when the rule does not exist or its policy cannot be
    /// inspected; callers treat that as "rule missing or unknown" and fall
    /// through to creation logic rather than failing outright.
    /// </remarks>
    private static string? GetRulePort(string ruleName)
    {
        try
        {
            return Store.GetLocalPorts(ruleName);
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, $"Failed to read port for firewall rule '{ruleName}'");
            return null;
        }
    }

    /// <summary>
    /// Returns true only when a matching rule already exists or was just added. Every failure path
    /// returns false rather than throwing.
    /// </summary>
    private static bool EnsureFirewallRuleExists(string ruleName, int protocol, int port, string description)
    {
        try
        {
            var existingPort = GetRulePort(ruleName);
            if (existingPort is not null)
            {
                // This is an exact string match against the rule's local ports. "8765" matches
                // port 8765, but a list or range such as "8765-8770" does not, so such a rule is
                // recreated.
                if (existingPort == port.ToString())
                {
                    var protocolName = protocol == UdpProtocol ? "UDP" : "TCP";
                    Log.Video.Debug($"Firewall rule '{ruleName}' already exists for {protocolName} port {port}");
                    return true;
                }
                else
                {
                    Log.Video.Info($"Firewall rule '{ruleName}' port changed from {existingPort} to {port}, recreating");
                    // The removal result is ignored, and creation is attempted even if the old
                    // rule could not be removed.
                    RemoveRule(ruleName);
                }
            }

            // Reached when the rule is missing, unreadable, or held a different port.
            return CreateRule(ruleName, protocol, port, description);
        }
        catch (Exception ex)
        {
            var protocolName = protocol == UdpProtocol ? "UDP" : "TCP";
            Log.Video.Warn(ex, $"Failed to ensure firewall rule for {protocolName} port {port}. " +
                "Connections may fail. Run as administrator or manually add the rule.");
            return false;
        }
    }

    private static bool CreateRule(string ruleName, int protocol, int port, string description)
    {
        var protocolName = protocol == UdpProtocol ? "UDP" : "TCP";

        try
        {
            Store.Add(new FirewallRuleSpec(ruleName, description, protocol, port, RuleGrouping));

            Log.Video.Info($"Created firewall rule '{ruleName}' for {protocolName} port {port}");
            return true;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException ||
                                   ex is COMException com && com.HResult == AccessDenied)
        {
            Log.Video.Warn(
                $"Administrator privileges required to create firewall rule '{ruleName}' for {protocolName} port {port}. " +
                "Mobile Camera may be blocked by the firewall until the rule is added or the app is run as administrator.");
            return false;
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex,
                $"Could not create firewall rule '{ruleName}' for {protocolName} port {port}. " +
                "Mobile Camera may be blocked by the firewall. Allow the port in the firewall manually.");
            return false;
        }
    }

    /// <summary>
    /// An absent rule, a denied call and any other error all yield false and are logged only at
    /// debug level.
    /// </summary>
    private static bool RemoveRule(string ruleName)
    {
        try
        {
            Store.Remove(ruleName);

            Log.Video.Info($"Removed firewall rule '{ruleName}'");
            return true;
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, $"Failed to remove firewall rule '{ruleName}' (may not exist)");
            return false;
        }
    }

}

/// <summary>
/// Describes a single inbound firewall rule to be created by an
/// <see cref="IFirewallRuleStore"/>.
/// </summary>
/// <param name="Name">Rule name (must be unique within a target environment)</param>
/// <param name="Description">Human-readable rule description</param>
/// <param name="Protocol">Firewall protocol number (6 for TCP, 17 for UDP)</param>
/// <param name="Port">Local port the rule permits inbound traffic on</param>
/// <param name="Grouping">Rule grouping used to organize the rule in firewall configuration tools</param>
internal sealed record FirewallRuleSpec(
    string Name,
    string Description,
    int Protocol,
    int Port,
    string Grouping);
