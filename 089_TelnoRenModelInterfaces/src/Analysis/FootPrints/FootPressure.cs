/*
 * Holds one pressure level for each of six foot regions: front, middle and back, on the left and
 * the right.
 */
using System.Runtime.CompilerServices;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;

public sealed class FootPressure
{
    public FootPressureLevel LeftFront;
    public FootPressureLevel RightFront;
    public FootPressureLevel LeftMiddle;
    public FootPressureLevel RightMiddle;
    public FootPressureLevel LeftBack;
    public FootPressureLevel RightBack;
}
