/*
 * Merges the device lists of several hardware systems into one live list, and sends each streamer
 * request to the systems that handle the device's type. The constructor wraps the given systems in
 * a list whose contents never change. It also joins every system's connectivity-service device
 * list into one union list. TryCreateStreamer looks up the systems whose Types contain the id's
 * type and asks their factories in order. Dispose releases both lists once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.Core
{
    
    public abstract class DeviceConnectivityBase<TType, TId, TStreamer> : IDeviceConnectivity<TId, TStreamer>
        where TId : IHardwareDeviceIdentifier<string, TType>
    {
        protected readonly IObservableList<IHardwareSystemStreamer<TType, TId, TStreamer>> HardwareSystems;
        private readonly IObservableList<TId> _allDevices;
        private bool _isDisposed;

        protected DeviceConnectivityBase(IHardwareSystemStreamer<TType, TId, TStreamer>[] hardwareSystems, ISchedulers schedulerProvider)
        {
            if (hardwareSystems == null)
            {
                throw new ArgumentNullException("hardwareSystems");
            }

            if (schedulerProvider == null)
            {
                throw new ArgumentNullException("schedulerProvider");
            }
            // The create callback adds every system in one step and returns a no-op disposer, so
            // subscribing to the list never adds or removes anything later.
            HardwareSystems = ObservableChangeSet
                .Create<IHardwareSystemStreamer<TType, TId, TStreamer>>(l =>
                {
                    l.AddRange(hardwareSystems);
                    // No cancellation needed as we won't be making any
                    // changes to the data during the lifetime of the list.
                    return () => { };
                })
                .AsObservableList();

            // Or keeps a device in the union while at least one source list holds it. Catch logs
            // any error and swaps in an empty sequence, so the combined list gets a completion
            // instead of a fault.
            _allDevices =
                hardwareSystems
                    .Select(hwSys => hwSys.ConnectivityService.Devices.Connect())
                    .ToArray()
                    .Or()
                    .Catch((Exception a) =>
                {
                    Log.Collect.Error(a, "Error when listening on the IHardwareSystemStreamer<TType, TId, TStreamer>.ConnectivityService.Devices property");
                    return Observable.Empty<IChangeSet<TId>>();
                })
                .AsObservableList();
        }

        public IObservableList<TId> AvailableDevices
        {
            get { return _allDevices; }
        }

        public virtual TStreamer TryCreateStreamer(TId id)
        {
            // ToList takes one snapshot, so the type filter runs once and the emptiness check and
            // the loop see the same systems.
            var hwsysList = HardwareSystems.Items
                                              .Where(v => v.Types.Contains(id.Type))
                                              .ToList();
            // Empty means no system lists this device type at all.
            if (!hwsysList.Any())
            {
                throw new ArgumentOutOfRangeException("id", "Can't find matching hardware system for id").AddVar(() => id);
            }

            // Order matters. For example, if two systems list the type and the first factory
            // returns null, the streamer from the second factory is returned.
            foreach (var hws in hwsysList)
            {
                var ret = hws.StreamerFactory.TryCreateStreamer(id);
                if (ret != null)
                {
                    return ret;
                }
            }

            // This is reached only when every matching factory returned null.
            throw new ArgumentOutOfRangeException("id", "Can't find matching hardware system for id").AddVar(() => id);

        }

        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The finally block sets the flag even if a Dispose call throws, so a later call
            // returns at once instead of trying again.
            try
            {
                _allDevices.Dispose();
                HardwareSystems.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
