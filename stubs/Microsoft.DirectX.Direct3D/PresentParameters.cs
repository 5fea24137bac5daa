// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D.dll): how a device presents.
namespace Microsoft.DirectX.Direct3D
{
    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public int BackBufferCount { get; set; }
        public PresentFlag PresentFlag { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
    }
}
