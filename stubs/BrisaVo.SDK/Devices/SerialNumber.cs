// Stand-in for the BrisaVo SDK (pressure-mat device SDK): a device serial number.
namespace BrisaVo.SDK.Devices
{
    public class SerialNumber
    {
        public string Code { get; set; }
    }
}
