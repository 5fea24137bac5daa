/*
 * Finds launch monitors on the local network with Zeroconf/mDNS, keeps them in a reactive device
 * cache, and hands out receivers for them. Each Update call picks usable network interfaces,
 * resolves hosts for one service type, turns each host into a device through Connect.UseDevice,
 * and diffs that list into the cache under a lock. The cache feeds the public Devices list, which
 * is merged with recorded-data identifiers when debug settings allow them. It also feeds a cache
 * holding one Receiver per device. A DisconnectHelper on each receiver removes its device when the
 * connection is lost, and that removal disposes the receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using DynamicData;
using EltaZa.LaunchMonitor;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using Zeroconf;

namespace MelraLin.Collect.BriteTixKit
{
    public sealed class ConnectivityService :
        IHardwareSystemConnectivityService<
            LaunchMonitorTypeEnum,
            LaunchMonitorIdentifier,
            LaunchMonitorAddress>,
        IHardwareSystemReceiverFactory<
            LaunchMonitorIdentifier, ILaunchMonitorReceiver>, IPollable
    {
        private const string Make = "BriteTix";
        private const string Model = "KIT";
        /// <summary>
        /// Model name given to receivers built from recorded data files, so they can be told apart
        /// from live units.
        /// </summary>
        private const string ModelFake = $"{Model} (Recorded)";

        /// <summary>
        /// Fixed at construction; while false, Update returns at once and no live device is ever
        /// discovered.
        /// </summary>
        private readonly bool _initialized;

        /// <summary>
        /// Keyed by identifier plus the device's hash code, so two device objects with the same Id
        /// still get separate entries.
        /// </summary>
        private readonly SourceCache<IDevice, (LaunchMonitorIdentifier identifier, int hashCode)>
            _devices = new(d => DeviceToIdentifier(d));

        private bool _isDisposed;

        /// <summary>
        /// Built by transforming _devices, so its keys are the same tuples as the device cache's
        /// keys.
        /// </summary>
        private readonly IObservableCache<Receiver, (LaunchMonitorIdentifier identifier, int hashCode)>
            _receivers;

        /// <summary>
        /// Holds the DisconnectHelper pipeline; disposing it unhooks every receiver's Disconnected
        /// handler.
        /// </summary>
        private readonly IDisposable _removeDeviceWhenDisconnected;

        private readonly DebugSettings? _debugSettings;
        private readonly LaunchMonitorSettings _launchMonitorSettings;

        public ConnectivityService(Initializer initializer, LaunchMonitorSettings launchMonitorSettings, DebugSettings? debugSettings = null)
        {
            _initialized = initializer.Initialize();
            Types = [LaunchMonitorTypeEnum.BriteTixKit];
            _launchMonitorSettings = launchMonitorSettings ?? throw new ArgumentNullException(nameof(launchMonitorSettings));
            _debugSettings = debugSettings;

            // Drops the key so the live identifiers become a plain list that can be combined with
            // the fake list below.
            var live = _devices
                .Connect()
                .Transform(DeviceToIdentifier)
                .Transform(_ => _.identifier)
                .RemoveKey()
                ;

            // Each recorded-data path becomes an identifier that stays in the list only while
            // UseFakeLaunchMonitorDevices is true; without debug settings the fake side is always
            // empty.
            var fake =
                debugSettings is not null
                    ? ReceiverFake
                        .GetFakeDataFilePaths()
                        .Select(path => new LaunchMonitorIdentifier(path, LaunchMonitorTypeEnum.BriteTixKit))
                        .AsObservableChangeSet()
                        .FilterOnObservable(
                            _ => debugSettings
                                .GetReactiveProperty(v => v.UseFakeLaunchMonitorDevices)
                        )
                    : Array.Empty<LaunchMonitorIdentifier>().AsObservableChangeSet()
                ;

            // Contains identifiers present in either the live or the fake source.
            Devices = live
                .Or(fake)
                .AsObservableList();

            // A Receiver is created when a device enters the cache; DisposeMany disposes it when
            // that device is removed or the cache is disposed.
            _receivers =
                _devices
                    .Connect()
                    .Transform(((device, id) =>
                    {
                        var metadata = new LaunchMonitorMetadata(Make, Model);
                        return new Receiver(
                            device,
                            id.identifier,
                            default,
                            metadata,
                            _launchMonitorSettings
                        );
                    }))
                    .DisposeMany()
                    .AsObservableCache();

            // Wraps each receiver in a DisconnectHelper; DisposeMany disposes the helper, and so
            // unhooks its handler, when the receiver leaves the cache.
            _removeDeviceWhenDisconnected = _receivers
                .Connect()
                .Transform(_ => new DisconnectHelper(this, _))
                .DisposeMany()
                .AsObservableCache()
                .Connect()
                .Subscribe();
        }

        /// <summary>
        /// Called by DisconnectHelper; removing the device cascades through both pipelines and
        /// disposes the matching receiver and helper. It takes the same lock as Update and
        /// TryCreateReceiver.
        /// </summary>
        private void NotifyDisconnected(IDevice device)
        {
            lock (_devices)
            {
                _devices.Remove(device);
            }
        }

        public IObservableList<LaunchMonitorIdentifier> Devices { get; }

        public LaunchMonitorTypeEnum[] Types { get; }

        /// <summary>
        /// A device with no Id falls back to its hash code as text, e.g. a null Id and hash 12345
        /// give identifier "12345" with hash 12345.
        /// </summary>
        public static (LaunchMonitorIdentifier identifier, int hashCode) DeviceToIdentifier(IDevice d)
        {
            return (new LaunchMonitorIdentifier(d.Id ?? d.GetHashCode().ToString(), LaunchMonitorTypeEnum.BriteTixKit), d.GetHashCode());
        }

        /// <summary>
        /// Marks the service disposed in the finally block even if a disposal throws, so a second
        /// call returns without retrying.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            try
            {
                _removeDeviceWhenDisconnected.Dispose();
                _receivers.Dispose();
                _devices.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Fake paths skip the cache and get a new ReceiverFake on every call. Live identifiers
        /// return the cached Receiver, or null if it has not been discovered, with the recording
        /// settings reapplied each time.
        /// </summary>
        public ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier)
        {
            // Check for fake/test data paths first
            if (ReceiverFake.IsFakeDataPath(identifier.Identifier))
            {
                var address = new LaunchMonitorAddress(identifier.Identifier, LaunchMonitorTypeEnum.BriteTixKit);
                var metadata = new LaunchMonitorMetadata(Make, ModelFake);
                return new ReceiverFake(identifier, address, metadata);
            }

            lock (_devices)
            {
                var result = GetReceiverFromIdentifier(identifier);
                if (result is not null)
                {
                    result.DebugRecordingEnabled = _debugSettings?.EnableBriteTixKitRecording ?? false;
                    result.DebugRecordingDirectory = _debugSettings?.BriteTixKitRecordingDirectory;
                }
                return result;
            }
        }

        public LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier)
        {
            // BriteTix KIT doesn't need addresses - discovery is handled via Zeroconf in Update()
            return null;
        }

        /// <summary>
        /// Blocks the calling thread until discovery ends. It runs the async search on the thread
        /// pool, and the scan with its retries can take several seconds.
        /// </summary>
        public void Update()
        {
            if (!_initialized)
            {
                return;
            }

            // Get usable network interfaces before attempting resolution
            var usableInterfaces = GetUsableNetworkInterfaces();

            // If no usable interfaces found, skip the Zeroconf resolution entirely
            if (usableInterfaces.Length == 0)
            {
                Log.Collect.Debug("No usable network interfaces found for mDNS/Zeroconf - skipping BriteTix KIT device discovery");
                return;
            }

            IReadOnlyList<IDevice> devices;
            try
            {
                // Any failure is logged and the method returns before touching the cache, so
                // devices found earlier stay listed.
                devices = Task.Run(() => FindDevicesAsync(usableInterfaces)).GetAwaiter().GetResult();
            }
            catch (System.Net.NetworkInformation.NetworkInformationException ex)
            {
                Log.Collect.Debug(ex, "BriteTix KIT device discovery failed - network adapter may not support mDNS/Zeroconf");
                return;
            }
            catch (Exception ex)
            {
                Log.Collect.Debug(ex, "BriteTix KIT device discovery failed");
                return;
            }

            // Devices match only when both Id and hash code match. A cached device missing from
            // this scan is removed, which disposes its receiver; a new match adds a receiver.
            lock (_devices)
            {
                _devices.EditDiff(
                    devices,
                    (a, b) => DeviceToIdentifier(a).Equals(DeviceToIdentifier(b))
                );
            }
        }

        /// <summary>
        /// Gets all network interfaces that are suitable for mDNS/Zeroconf discovery.
        /// Filters out loopback, down, and interfaces whose IPv4 properties cannot be read.
        /// </summary>
        private static NetworkInterface[] GetUsableNetworkInterfaces()
        {
            try
            {
                // An interface passes only if it is up, is not loopback, and its IPv4 properties
                // can be read.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(iface =>
                    {
                        if (iface.OperationalStatus != OperationalStatus.Up)
                        {
                            return false;
                        }

                        if (iface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        {
                            return false;
                        }

                        try
                        {
                            // The result is discarded; the call only checks whether IPv4
                            // properties are readable.
                            iface.GetIPProperties().GetIPv4Properties();
                            return true;
                        }
                        catch (NetworkInformationException)
                        {
                            return false;
                        }
                    })
                    .ToArray();
            }
            catch (Exception ex)
            {
                // An empty array makes Update log and skip discovery for this poll.
                Log.Collect.Debug(ex, "Failed to enumerate network interfaces");
                return Array.Empty<NetworkInterface>();
            }
        }

        private static async Task<IReadOnlyList<IDevice>> FindDevicesAsync(NetworkInterface[] interfaces)
        {
            // mDNS service type browsed; each resolve scans for two seconds, with two retries two
            // seconds apart.
            const string protocol = "_launchMonitor._tcp.local.";
            var scanTime = TimeSpan.FromSeconds(2);
            var retries = 2;
            var retryDelayMilliseconds = 2000;

            var hosts = await ZeroconfResolver.ResolveAsync(
                protocol,
                scanTime,
                retries,
                retryDelayMilliseconds,
                null,
                default,
                interfaces
            );

            // Hosts are filtered one by one, and a host that fails any check is skipped without
            // affecting the others.
            var result = new List<IDevice>();
            foreach (var host in hosts)
            {
                // Skip devices with an empty or generic name
                if (string.IsNullOrEmpty(host.DisplayName) || host.DisplayName == "linux")
                {
                    Log.Collect.Debug($"Skipping invalid BriteTix device: {host.DisplayName} at {host.IPAddress}");
                    continue;
                }

                // Skip devices without services
                if (!host.Services.Any())
                {
                    Log.Collect.Debug($"Skipping BriteTix device with no services: {host.DisplayName}");
                    continue;
                }

                try
                {
                    // The first three characters of the advertised name are dropped and replaced
                    // by "torbenia_"; a display name shorter than three characters throws here and is
                    // logged and skipped by the catch below.
                    var device = Connect.UseDevice($"torbenia_{host.DisplayName.Remove(0, 3)}");
                    // A null from UseDevice is dropped without logging.
                    if (device != null)
                    {
                        result.Add(device);
                    }
                }
                catch (Exception ex)
                {
                    Log.Collect.Debug(ex, $"Failed to create BriteTix device from {host.DisplayName}");
                }
            }

            return result;
        }

        /// <summary>
        /// Linear search matching only the identifier part of the key; if two entries share an
        /// identifier with different hash codes, the first one enumerated is returned.
        /// </summary>
        private Receiver? GetReceiverFromIdentifier(LaunchMonitorIdentifier launchMonitorIdentifier)
        {
            foreach (var item in _receivers.KeyValues)
            {
                if (item.Key.identifier.Equals(launchMonitorIdentifier))
                {
                    return item.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Links a receiver's Disconnected event to removal of its device from the service's cache.
        /// </summary>
        private sealed class DisconnectHelper : IDisposable
        {
            private readonly ConnectivityService _cs;
            private readonly Receiver _receiver;

            public DisconnectHelper(ConnectivityService cs, Receiver receiver)
            {
                _cs = cs;
                _receiver = receiver;
                receiver.Disconnected += OnDisconnect;
            }

            private void OnDisconnect(DisconnectReasonEnum disconnectReasonEnum)
            {
                // Only a lost connection removes the device; other reasons leave it and its
                // receiver cached.
                if (disconnectReasonEnum == DisconnectReasonEnum.ConnectionLost)
                {
                    _cs.NotifyDisconnected(_receiver.Device);
                }
            }

            public void Dispose()
            {
                // Unsubscribing keeps a removed receiver from calling back into the service.
                _receiver.Disconnected -= OnDisconnect;
            }
        }
    }
}
