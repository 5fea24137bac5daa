using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public static class DeviceWithPoolsExtensions
{
    public static Ref<Device> ShareDevice(this Ref<DeviceWithPools> deviceWithPools)
    {
        // The counter holds this shared reference, so the returned Ref keeps the DeviceWithPools
        // alive until the Ref is released.
        var shared = deviceWithPools.Share();
        
        return new Ref<Device>(deviceWithPools.Value.Device,
            new DependencyOnlyReferenceCounter<DeviceWithPools>(shared), // Make sure the device lives as long as deviceWithPools lives. Some internal dx stuff still references it.
            false); // We don't own the Device, since it also lives inside the deviceWithPools, so don't dispose it :)
    }
}
