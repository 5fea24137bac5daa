/*
 * Exposes the devices of a fixed set of hardware systems as one live list. The systems are kept in
 * a list filled once at construction. Each system's device list is merged with Or, so a device is
 * present while any system reports it. Dispose releases both lists once.
 */
using DynamicData;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Core;

public abstract class DeviceConnectivityBaseModel<TType, TId, TAddress>
    : IDeviceConnectivity<TId>, IDisposable
    where TId : IHardwareDeviceIdentifier<String, TType>
    where TAddress : struct
{
    protected readonly IObservableList<IHardwareSystem<TType, TId, TAddress>> HardwareSystems;
    
    private readonly IObservableList<TId> _allDevices;
    
    private bool _isDisposed = false;

    protected DeviceConnectivityBaseModel(IHardwareSystem<TType, TId, TAddress>[] hardwareSystems)
    {
        ArgumentNullException.ThrowIfNull(hardwareSystems, nameof(hardwareSystems));

        HardwareSystems = ObservableChangeSet.Create<IHardwareSystem<TType, TId, TAddress>>((l) =>
        {
            l.AddRange(hardwareSystems);
            // Nothing to tear down: the list only ever holds the constructor's array.
            return () => { };
        }).AsObservableList();
        
        _allDevices = hardwareSystems
            .Select(hwSys =>
            {
                return hwSys.ConnectivityService.Devices.Connect();
            })
            .ToArray()
            .Or()
            .Catch((Exception a) => {
                Log.Collect.Error(a, "Error when listening on the IHardwareSystem<TType, TId, TAddress>.ConnectivityService.Devices property");
                return Observable.Empty<IChangeSet<TId>>();
            })
            .AsObservableList();
    }
    
    // Public Properties

    public IObservableList<TId> AvailableDevices => _allDevices;
    
    public virtual void Dispose()
    {
        if (_isDisposed)
            return;
        // The finally marks disposal even if releasing a list throws, so later calls return at
        // once.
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
