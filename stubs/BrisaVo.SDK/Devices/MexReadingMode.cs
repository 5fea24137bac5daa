// Stand-in for the BrisaVo SDK (pressure-mat device SDK): single-frame or batch reading.
namespace BrisaVo.SDK.Devices
{
    public enum MexReadingMode
    {
        Single,
        Batch
    }
}
