// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.dll): the stream over locked resource memory.
// Here it is a plain stream over a managed byte array of fixed size.
using System.IO;

namespace Microsoft.DirectX
{
    public class GraphicsStream : MemoryStream
    {
        public GraphicsStream(byte[] memory)
            : base(memory, true)
        {
        }
    }
}
