/*
 * Keeps a reactive list of GaldaRio radars found on the network through the SDK's TCP discovery,
 * and builds receivers and addresses for them. Update asks the SDK to search, and the discovered
 * and finished events call UpdateInternal, which rereads every TCP device slot and diffs the
 * result into the _devices cache. Devices is a live projection of that cache to identifiers.
 * TryCreateReceiver and TryGetAddress look entries up in the same cache under the same lock. If
 * the initializer fails, no SDK is kept and the service stays empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using SportIntfManager = MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf.SportIntfManager;

namespace MelraLin.Collect.GaldaRioNew
{
    /// <summary>
    /// Tracks GaldaRio radars found over TCP and exposes them as identifiers; each device is
    /// keyed by its name, so two radars with the same name collapse into one entry.
    /// </summary>
    public sealed class ConnectivityService 
        : IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>,
          IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>, IPollable
    {
        /// <summary>
        /// Keyed by DeviceToIdentifier, that is, by radar name and type; the cache is also the lock
        /// object for every edit and lookup below.
        /// </summary>
        private readonly SourceCache<GaldaRioDeviceInfo, LaunchMonitorIdentifier> _devices =
            new SourceCache<GaldaRioDeviceInfo, LaunchMonitorIdentifier>(DeviceToIdentifier);

        public LaunchMonitorTypeEnum[] Types { get; } =
        { 
            LaunchMonitorTypeEnum.GaldaRio
        };
        
        public ConnectivityService(Initializer initializer)
        {
            // Initialize runs here; when it returns false, _sdk stays null and every SDK call in
            // this class is skipped.
            if (initializer.Initialize())
            {
                _sdk = initializer.GolfIntfManager;
            }

            // Built before the null check so consumers always get a list, which stays empty when
            // there is no SDK. Each cached info is projected to its identifier and the keys are
            // dropped, giving a plain list.
            Devices = _devices.Connect()
                .Transform(DeviceToIdentifier!)
                .RemoveKey()
                .AsObservableList();
            
            if (_sdk == null)
                return;
            
            // Handlers are attached only when an SDK is present, and Dispose detaches them again.
            _sdk.OnRadarDeviceDiscoveryStartedEvent += OnRadarDeviceDiscoveryStarted;
            _sdk.OnRadarDeviceDiscoveredEvent += OnRadarDeviceDiscovered;
            _sdk.OnRadarDeviceDiscoveryFinishedEvent += OnRadarDeviceDiscoveryFinished;
            _sdk.OnRadarNotSupportedLicenseKeyEvent += OnRadarNotSupportedLicenseKey;
            _sdk.OnRadarTextMessageEvent += OnRadarTextMessageEvent;
        }

        private void OnRadarNotSupportedLicenseKey(SportIntfManager sportIntfManager)
        {
            Log.Collect.Warn("License key not supported by radar / SDK");
        }

        private void OnRadarDeviceDiscoveryFinished(SportIntfManager sportIntfManager, int connectionType)
        {
            Log.Collect.Debug("Device discovery finished");
            
            // Refreshes once more when the search ends, on top of the refresh made for each
            // discovered device.
            UpdateInternal();
        }

        private void OnRadarDeviceDiscovered(SportIntfManager sportIntfManager, int connectionType, int index)
        {
            Log.Collect.Debug("Device discovered");
            
            // The index is ignored; the whole TCP device list is reread on every discovery.
            UpdateInternal();
        }

        private void OnRadarDeviceDiscoveryStarted(SportIntfManager sportIntfManager, int connectionType)
        {
            Log.Collect.Debug("Device discovery started..");
        }

        public IObservableList<LaunchMonitorIdentifier> Devices { get; }

        /// <summary>
        /// Returns null for a default info. UpdateInternal filters those out before editing the
        /// cache, so cache keys are never null.
        /// </summary>
        private static LaunchMonitorIdentifier? DeviceToIdentifier(GaldaRioDeviceInfo deviceInfo)
        {
            if (deviceInfo.IsDefault())
            {
                return null;
            }
            
            return new LaunchMonitorIdentifier(deviceInfo.Name!, LaunchMonitorTypeEnum.GaldaRio);
        }
        
        public void Update()
        {
            // Only starts a search; results arrive through the discovery events handled above.
            _sdk?.FindTcpDevices();
            
            Log.Collect.Trace("Searching for TCP Devices..");
        }

        private void UpdateInternal()
        {
            if (_sdk == null)
                return;
            
            // Default infos are skipped, and an empty result is treated as nothing found.
            var discoveredDeviceInfos = new List<GaldaRioDeviceInfo>();
            // Each slot's name, host and port are read separately by index and combined into one
            // info.
            int count = _sdk.GetTcpDeviceCount();

            for (int i = 0; i < count; i++)
            {
                _sdk.GetTcpDeviceName(i, out String name);
                _sdk.GetTcpDeviceHost(i, out String host);
                _sdk.GetTcpDevicePort(i, out uint port);

                var discoveredDevice = new GaldaRioDeviceInfo()
                {
                    Name = name,
                    HostIp = host,
                    Port = port
                };

                if (!discoveredDevice.IsDefault())
                {
                    discoveredDeviceInfos.Add(discoveredDevice);
                }
            }

            // When nothing valid is found, the cache is left unchanged, so earlier devices stay
            // listed.
            if (discoveredDeviceInfos.Count == 0)
            {
                return;
            }

            // EditDiff replaces the cache contents with these devices, removing entries whose
            // identifier no longer matches.
            lock (_devices)
            {
                // Items are compared only by the identifier made from their name, so host and port
                // take no part in the comparison. The null-forgiving operator holds because
                // default infos were filtered out above.
                _devices.EditDiff(discoveredDeviceInfos, 
                (a, b) => DeviceToIdentifier(a)!.Equals(DeviceToIdentifier(b)));
            }
        }

        /// <inheritdoc />
        /// <summary>
        ///  Dispose resources
        /// </summary>
        public void Dispose()
        {
            // Repeat calls return at once; the finally block marks the object disposed even when a
            // step throws.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // The cache is disposed before the SDK check, so it is released even when there is
                // no SDK.
                _devices.Dispose();
                
                if(_sdk == null)
                    return;
                        
                _sdk.OnRadarDeviceDiscoveredEvent -= OnRadarDeviceDiscovered;
                _sdk.OnRadarDeviceDiscoveryStartedEvent -= OnRadarDeviceDiscoveryStarted;
                _sdk.OnRadarDeviceDiscoveryFinishedEvent -= OnRadarDeviceDiscoveryFinished;
                _sdk.OnRadarNotSupportedLicenseKeyEvent -= OnRadarNotSupportedLicenseKey;
                _sdk.OnRadarTextMessageEvent -= OnRadarTextMessageEvent;
            }
            finally
            {
                _isDisposed = true;
            }
        }
        
        /// <summary>
        /// Logs the message source and text at trace level only.
        /// </summary>
        private static void OnRadarTextMessageEvent(SportIntfManager sportIntfManager, TextMessage textMessage)
        {
            Log.Collect.Trace($"Source: 0x{textMessage.Source}");
            Log.Collect.Trace($"{textMessage.Msg}");
        }
        
        public ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier)
        {
            // The lock spans both the lookup and the construction. GetDeviceInfoFromId takes the
            // same lock again, which Monitor allows on the same thread.
            lock (_devices)
            {
                var info = GetDeviceInfoFromId(identifier);

                // An identifier that is not in the cache yields the default info, and so no
                // receiver.
                if (info.IsDefault())
                {
                    return null;
                }
                
                var address = new LaunchMonitorAddress(info.HostIp!, LaunchMonitorTypeEnum.GaldaRio);
                
                // _sdk is non-null whenever the cache has entries, because only UpdateInternal
                // fills the cache and it returns early without an SDK.
                var receiver = new Receiver(_sdk!, address, identifier, info, new LaunchMonitorMetadata(identifier));

                return receiver;
            }
        }
        
        public LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier)
        {
            var info = GetDeviceInfoFromId(identifier);
            
            if(info.IsDefault())
            {
                return null;
            }

            // The address holds only the host; the port is not part of it.
            return new LaunchMonitorAddress(info.HostIp!, LaunchMonitorTypeEnum.GaldaRio);
        }
        
        /// <summary>
        /// Scans the cache linearly under its lock and returns the default value when no key equals
        /// the identifier.
        /// </summary>
        private GaldaRioDeviceInfo GetDeviceInfoFromId(LaunchMonitorIdentifier launchMonitorIdentifier)
        {
            lock (_devices)
            {
                foreach (var d in _devices.KeyValues)
                {
                    if (d is { Key: var key } && key.Equals(launchMonitorIdentifier))
                    {
                        return d.Value;
                    }
                }
            }

            return default;
        }

        private readonly MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.GolfIntf.GolfIntfManager? _sdk;
        
        private bool _isDisposed;
    }
}
