/*
 * Selects which centre-of-pressure trace to draw; Center is the default value.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum CopTraceTypeEnum
{
    Center,
    LeftFoot,
    RightFoot
}
