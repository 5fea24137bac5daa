// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.dll): base class of the DirectX errors.
using System;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public DirectXException()
        {
        }

        public DirectXException(string message)
            : base(message)
        {
        }
    }
}
