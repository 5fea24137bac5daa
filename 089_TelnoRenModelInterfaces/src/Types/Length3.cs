/*
 * Three lengths, one per axis; subtraction is per axis, so [3 m,2 m,1 m] minus [1 m,1 m,1 m] gives
 * [2 m,1 m,0 m].
 */
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Types;

public readonly struct Length3(Length x, Length y, Length z)
{
    public readonly Length X = x;
    public readonly Length Y = y;
    public readonly Length Z = z;

    public static Length3 operator -(Length3 a, Length3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    public override string ToString() => $"[{X},{Y},{Z}]";
}
