/*
 * Lists interpolation choices, and Linear is zero, so it is the default value.
 */
namespace TelnoRen.Model.Interfaces.Analysis;

public enum InterpolationMethod
{
	Linear=0,
	Akima,
	Step,
	CubicSplineRobust,
}
