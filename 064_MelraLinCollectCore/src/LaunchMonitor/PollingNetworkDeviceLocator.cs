/*
 * Turns the endpoints that a PollingNetworkLocator finds reachable into launch monitor
 * identifiers, and resolves an identifier back to its address. Each reachable endpoint is mapped
 * to an address and stored in a cache keyed by the identifier derived from that address. The cache
 * is then projected into a plain list of identifiers. A shared lock orders cache updates against
 * lookups and disposal.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

using DynamicData;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

public sealed class PollingNetworkDeviceLocator : IDisposable
{
    private readonly IObservableCache<LaunchMonitorAddress, LaunchMonitorIdentifier> _devices;
    private readonly PollingNetworkLocator _pollingNetworkLocator;

    private bool _isDisposed;
    private readonly object _syncRoot = new();

    public PollingNetworkDeviceLocator(
        IObservableList<IPEndPoint> possibleEndPoints,
        Func<LaunchMonitorAddress, LaunchMonitorIdentifier> addressToIdentifier,
        Func<IPEndPoint, LaunchMonitorAddress> endPointToAddress,
        IObservable<bool> enablePolling,
        ISchedulers schedulers)
    {
        _pollingNetworkLocator = new PollingNetworkLocator(possibleEndPoints, enablePolling, schedulers);

        // Synchronize on _syncRoot so that change notifications from the polling side never
        // interleave with TryGetAddress or Dispose, which take the same lock.
        _devices = _pollingNetworkLocator.AvailableLocations
            .Connect()
            .Synchronize(_syncRoot)
            .Transform(endPointToAddress)
            .AddKey(addressToIdentifier)
            .AsObservableCache();

        Devices = _devices
            .Connect()
            .Transform(addressToIdentifier)
            .RemoveKey()
            .AsObservableList();
    }

    public IObservableList<LaunchMonitorIdentifier> Devices { get; }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            lock (_syncRoot)
            {
                _devices.Dispose();
                _pollingNetworkLocator.Dispose();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Returns null when no currently reachable endpoint maps to this identifier.
    /// </summary>
    public LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier)
    {
        ArgumentNullException.ThrowIfNull(identifier);

        lock (_syncRoot)
        {
            var lookup = _devices.Lookup(identifier);

            return lookup.HasValue
                ? lookup.Value
                : null;
        }
    }
}
