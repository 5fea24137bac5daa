/*
 * Four pressure levels from None to High. None is 0 and the enum's default value.
 */
namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;

public enum FootPressureLevel
{
    None,
    Light,
    Medium,
    High,
}
