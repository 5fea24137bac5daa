/*
 * Six float force and moment components laid out sequentially in the order Fx, Fy, Fz, Mx, My, Mz.
 * The indexer, CopyTo and ToArray all follow this order.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelraLin.Collect.AxioForce.Wrappers;

[StructLayout(LayoutKind.Sequential)]
public struct ForceValues
{
    public const int Length = 6;

    public float Fx;
    public float Fy;
    public float Fz;
    public float Mx;
    public float My;
    public float Mz;

    /// <summary>
    /// Indices 0 to 5 follow the field order; any other index throws.
    /// </summary>
    public readonly float this[int index]
        => index switch
        {
            0 => Fx,
            1 => Fy,
            2 => Fz,
            3 => Mx,
            4 => My,
            5 => Mz,
            _ => throw new IndexOutOfRangeException()
        };

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly void CopyTo(float[] destination)
    {
        destination[0] = Fx;
        destination[1] = Fy;
        destination[2] = Fz;
        destination[3] = Mx;
        destination[4] = My;
        destination[5] = Mz;
    }

    public readonly float[] ToArray() =>
        [Fx, Fy, Fz, Mx, My, Mz];
}
