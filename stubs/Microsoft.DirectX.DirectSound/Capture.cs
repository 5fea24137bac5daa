// Stand-in for Managed DirectX 1.1 DirectSound (Microsoft.DirectX.DirectSound.dll): a capture device. There is no
// DirectSound here, so opening a device fails as DirectSound does for a missing driver.
using System;

namespace Microsoft.DirectX.DirectSound
{
    public class Capture : IDisposable
    {
        public Capture(Guid driverGuid)
        {
            throw new DirectXException("No sound driver is available for capture device " + driverGuid + ".");
        }

        public void Dispose()
        {
        }
    }
}
