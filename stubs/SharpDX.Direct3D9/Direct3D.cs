// Stand-in for SharpDX.Direct3D9 (managed binding of d3d9.dll): Direct3D 9 is not available here, so creating the
// Direct3D object (and with it any device or texture) fails with D3DERR_NOTAVAILABLE, as on a machine or remote session
// without Direct3D 9Ex; the callers then take their software path.
using System;

namespace SharpDX.Direct3D9
{
    public class Direct3D : ComObject
    {
        public Direct3D()
        {
            throw ResultCode.NotAvailableException(nameof(Direct3D));
        }

        /// <summary>Describes adapter <paramref name="adapter"/>; never reached, since no Direct3D object can be created.</summary>
        public AdapterIdentifier GetAdapterIdentifier(int adapter)
        {
            throw ResultCode.NotAvailableException(nameof(GetAdapterIdentifier));
        }
    }

    public class Direct3DEx : Direct3D
    {
    }

    public class AdapterIdentifier
    {
        public string Description;
    }

    /// <summary>The Direct3D 9 result codes the callers test.</summary>
    public static class ResultCode
    {
        public static readonly ResultDescriptor NotAvailable = new ResultDescriptor(unchecked((int)0x8876086A), "SharpDX.Direct3D9", "D3DERR_NOTAVAILABLE", "NotAvailable");
        public static readonly ResultDescriptor DeviceLost = new ResultDescriptor(unchecked((int)0x88760868), "SharpDX.Direct3D9", "D3DERR_DEVICELOST", "DeviceLost");
        public static readonly ResultDescriptor DeviceRemoved = new ResultDescriptor(unchecked((int)0x88760870), "SharpDX.Direct3D9", "D3DERR_DEVICEREMOVED", "DeviceRemoved");
        public static readonly ResultDescriptor DeviceHung = new ResultDescriptor(unchecked((int)0x88760874), "SharpDX.Direct3D9", "D3DERR_DEVICEHUNG", "DeviceHung");

        internal static SharpDXException NotAvailableException(string what) =>
            new SharpDXException(NotAvailable.Result, $"Direct3D 9 is not available ({what}).");
    }
}
