/*
 * Defines the view-angle options; None is 0 and the default value, and Quadruple is 4.
 */
#nullable enable
namespace TelnoRen.ViewModel.Interfaces
{
    public enum ViewAnglesEnum
    {
        None,
        Single,
        Dual,
        Triple,
        Quadruple
    }
}
#nullable restore
