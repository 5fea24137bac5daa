using System;
using System.Linq;
using Makaretu.Dns;
using MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera.Discovery;

/// <summary>
/// Advertises the mobile camera service via mDNS/DNS-SD on the local network.
/// </summary>
public sealed class ServiceAdvertiser : IDisposable
{
    /// <summary>
    /// Created in Start and cleared in Stop, so a stopped advertiser can be started again with
    /// fresh instances.
    /// </summary>
    private MulticastService? _mdns;
    private ServiceDiscovery? _serviceDiscovery;
    private readonly string _serviceType = "_camstream._tcp";
    private readonly string _serviceName;
    private ushort _port;
    private ServiceProfile? _serviceProfile;
    private bool _isAdvertising;
    private bool _isDisposed;

    public event EventHandler<string>? StatusChanged;

    /// <summary>
    /// The port can still be changed through UpdatePort until Start reads it into the profile.
    /// </summary>
    public ServiceAdvertiser(string serviceName, ushort port = 8765)
    {
        _serviceName = serviceName;
        _port = port;
    }

    /// <summary>
    /// Updates the port to advertise. Must be called before Start().
    /// </summary>
    internal void UpdatePort(ushort port)
    {
        // Has no effect on a running advertisement; the profile keeps the port it was built with.
        _port = port;
    }

    /// <summary>
    /// Starts advertising the service on the local network.
    /// </summary>
    public void Start()
    {
        // A second Start while advertising is a no-op, checked before the disposed check.
        if (_isAdvertising) return;
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        try
        {
            _mdns = new MulticastService();
            _serviceDiscovery = new ServiceDiscovery(_mdns);

            // Get local IP addresses to advertise
            var addresses = LocalNetworkInfo.GetLocalIPAddresses().ToList();
            // Advertising continues with an empty address list; only a warning is logged.
            if (addresses.Count == 0)
            {
                Log.Video.Warn("mDNS: No local IP addresses found, service may not be discoverable");
            }

            // Create service profile
            _serviceProfile = new ServiceProfile(
                instanceName: _serviceName,
                serviceName: _serviceType,
                port: _port,
                addresses: addresses);

            // Add TXT record entries with service metadata
            _serviceProfile.AddProperty("version", "1.0");
            // These TXT values are fixed and the same for every instance.
            _serviceProfile.AddProperty("platform", "windows");
            _serviceProfile.AddProperty("app", "MotionCatalyst");

            // Start mDNS responder and advertising
            _mdns.Start();
            // The responder is started before the profile is advertised.
            _serviceDiscovery.Advertise(_serviceProfile);

            // Set only after both calls succeed, so a failed Start leaves Stop a no-op.
            _isAdvertising = true;
            StatusChanged?.Invoke(this, $"Advertising as '{_serviceName}' on port {_port}");
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "mDNS: Failed to start advertising");
            StatusChanged?.Invoke(this, $"Failed to start advertising: {ex.Message}");
            // Rethrown after logging; instances created before the failure stay assigned until the
            // next Start replaces them.
            throw;
        }
    }

    /// <summary>
    /// Stops advertising the service.
    /// </summary>
    public void Stop()
    {
        // Stop when not advertising does nothing, including not disposing anything.
        if (!_isAdvertising) return;

        // Cleared before teardown so a failure partway still leaves the advertiser marked stopped.
        _isAdvertising = false;

        try
        {
            // Stop advertising first
            if (_serviceProfile != null && _serviceDiscovery != null)
            {
                // Unadvertise comes before Stop so the removal can still go out over the running
                // responder.
                _serviceDiscovery.Unadvertise(_serviceProfile);
            }

            _mdns?.Stop();
            StatusChanged?.Invoke(this, "Stopped advertising");
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "mDNS: Error stopping advertising");
        }
        finally
        {
            // Dispose all instances
            _mdns?.Dispose();
            // Disposal runs even if stopping threw, and the fields are nulled so a later Start
            // begins fresh.
            _serviceDiscovery?.Dispose();

            _serviceProfile = null;
            _mdns = null;
            _serviceDiscovery = null;
        }
    }

    public bool IsAdvertising => _isAdvertising;

    public void Dispose()
    {
        if (_isDisposed) return;
        // Marked disposed before Stop so Start throws afterwards even if Stop fails.
        _isDisposed = true;

        Stop();
    }
}
