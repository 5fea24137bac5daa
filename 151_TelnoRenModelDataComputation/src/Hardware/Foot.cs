/*
 * Identifies a foot as either left or right.
 */
namespace TelnoRen.Model.DataComputation.Hardware
{
    enum Foot
    {
        Left,
        Right
    };
}
