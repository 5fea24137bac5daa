// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the units a frame's values are in.
namespace BrisaVo.SDK.Models
{
    public enum BrisaVoDataUnits
    {
        Raw,
        RawAdc,
        Bar,
        Psi
    }
}
