// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the settings of a mat device (port, batch size).
namespace BrisaVo.SDK.Devices
{
    public class MexSettings : DeviceSettings
    {
        public string Port { get; set; }

        public int FramesPerRequest { get; set; }
    }
}
