// Stand-in for SharpDX.Direct3D9 (managed binding of d3d9.dll): devices, textures and surfaces. Without a Direct3D object
// no device can be made, so every constructor fails with D3DERR_NOTAVAILABLE.
using System;

namespace SharpDX.Direct3D9
{
    public class Device : ComObject
    {
        protected Device()
        {
        }

        /// <summary>
        /// Throws here; SharpDX returns the Direct3D object the device was created from.
        /// </summary>
        public Direct3D Direct3D => throw ResultCode.NotAvailableException(nameof(Direct3D));
    }

    public class DeviceEx : Device
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags,
            params PresentParameters[] presentationParameters)
        {
            throw ResultCode.NotAvailableException(nameof(DeviceEx));
        }
    }

    public class Resource : ComObject
    {
        protected Resource()
        {
        }
    }

    public class BaseTexture : Resource
    {
        protected BaseTexture()
        {
        }
    }

    public class Texture : BaseTexture
    {
        /// <summary>Opens the shared resource <paramref name="sharedHandle"/> (or creates a texture when it is zero).</summary>
        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool, ref IntPtr sharedHandle)
        {
            throw ResultCode.NotAvailableException(nameof(Texture));
        }

        public Surface GetSurfaceLevel(int level) => throw ResultCode.NotAvailableException(nameof(GetSurfaceLevel));
    }

    public class Surface : Resource
    {
        protected Surface()
        {
        }
    }

    public struct PresentParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public MultisampleType MultiSampleType;
        public int MultiSampleQuality;
        public SwapEffect SwapEffect;
        public IntPtr DeviceWindowHandle;
        public bool Windowed;
        public PresentInterval PresentationInterval;
    }

    /// <summary>
    /// Has only four formats; Direct3D 9 defines many more.
    /// </summary>
    public enum Format
    {
        Unknown = 0,
        A8R8G8B8 = 21,
        A2B10G10R10 = 31,
        A16B16G16R16F = 113,
    }

    public enum SwapEffect
    {
        Discard = 1,
    }

    public enum PresentInterval
    {
        Immediate = unchecked((int)0x80000000),
    }

    public enum MultisampleType
    {
        None = 0,
    }

    public enum DeviceType
    {
        Hardware = 1,
    }

    [Flags]
    public enum CreateFlags
    {
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        SoftwareVertexProcessing = 0x20,
        HardwareVertexProcessing = 0x40,
    }

    [Flags]
    public enum Usage
    {
        RenderTarget = 0x1,
    }

    public enum Pool
    {
        Default = 0,
    }
}
