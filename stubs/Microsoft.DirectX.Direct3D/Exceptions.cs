// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D.dll): the device errors the callers
// catch. The stand-in device never loses itself, so nothing here raises them.
namespace Microsoft.DirectX.Direct3D
{
    public class GraphicsException : DirectXException
    {
        public GraphicsException()
        {
        }

        public GraphicsException(string message)
            : base(message)
        {
        }
    }

    public class DeviceLostException : GraphicsException
    {
    }

    public class DeviceNotResetException : GraphicsException
    {
    }
}
