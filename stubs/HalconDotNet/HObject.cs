// Stand-in for HalconDotNet (MVTec HALCON .NET, device SDK, not served): an iconic object (image).
// No camera is found here, so no image is ever grabbed.
using System;

namespace HalconDotNet
{
    public class HObject : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
