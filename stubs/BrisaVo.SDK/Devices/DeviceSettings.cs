// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the settings every device has.
using System.Drawing;

namespace BrisaVo.SDK.Devices
{
    public class DeviceSettings
    {
        public MexReadingMode ReadingMode { get; set; }

        public int BatchModeFps { get; set; }

        public Size FrameSize { get; set; }
    }
}
