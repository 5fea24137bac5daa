/*
 * Holds a Length2d size with both X and Y strictly positive in centimeters; otherwise the
 * constructor throws ArgumentOutOfRangeException, passing the rejected value to AddData.
 */
using MelraLin.Utils.Extensions;

namespace MelraLin.MotionCatalyst.DomainModel.Types;

public readonly struct OrientedSize
{
    public OrientedSize(Length2d size)
    {
        if (size.X.Centimeters <= 0)
            throw new ArgumentOutOfRangeException(nameof(size.X)).AddData(size.X, "size.X");
        if (size.Y.Centimeters <= 0)
            throw new ArgumentOutOfRangeException(nameof(size.Y)).AddData(size.Y, "size.Y");

        Size = size;
    }

    public Length2d Size { get; }
}
