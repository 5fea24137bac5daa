/*
 * Three axes with values zero to two; X is the default.
 */
namespace TelnoRen.Model.Analysis.Entries;

public enum AxisEnum
{
    X,
    Y,
    Z
}
