// Stand-in for SharpDX.Direct3D12 (Direct3D 12 binding over d3d12.dll): the debug layer. There is no Direct3D 12 runtime here,
// so asking for the debug interface fails the way device creation does.
using System;

namespace SharpDX.Direct3D12
{
    public class DebugInterface : ComObject
    {
        public DebugInterface(IntPtr nativePtr) : base(nativePtr)
        {
        }

        public static DebugInterface Get() => throw Device.NoDevice();

        public void EnableDebugLayer()
        {
        }
    }
}
