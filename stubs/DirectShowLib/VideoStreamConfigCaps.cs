// Stand-in for DirectShowLib (COM interop for DirectShow): VIDEO_STREAM_CONFIG_CAPS, the capabilities
// a capture pin reports for one of its media types. Nothing fills it here: no device is found.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [StructLayout(LayoutKind.Sequential)]
    public class VideoStreamConfigCaps
    {
        public Guid guid;
    }
}
