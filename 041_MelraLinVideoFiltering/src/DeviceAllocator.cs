/*
 * Allocates Direct3D 11 device wrappers on the hardware driver, passing the requested creation
 * flags through unchanged.
 */
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering
{
    public class DeviceAllocator : MelraLin.MotionCatalyst.DomainModel.Video.IObjectAllocator<DeviceWrapper, DeviceCreationFlags>
    {
        public DeviceWrapper Alloc(DeviceCreationFlags flags)
        {
            return DeviceWrapper.Create(SharpDX.Direct3D.DriverType.Hardware, flags);
        }
    }
}
