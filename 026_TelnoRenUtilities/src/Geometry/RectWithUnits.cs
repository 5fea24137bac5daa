/*
 * Defines an axis-aligned rectangle measured in UnitsNet lengths, stored as a centre, a size and a
 * separate offset, with a tolerance comparison alongside. The bounds, half size and corners are
 * all computed from Center and Size. Offset is carried through the constructors, rotations and
 * moves but plays no part in bounds, equality or hashing. Rotating returns a new rectangle sized
 * to the bounding box of the turned corners, so every result stays axis-aligned.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using UnitsNet;

namespace TelnoRen.Utilities.Geometry;

/// <summary>
/// Axes-aligned rectangle with units
/// </summary>
public readonly struct RectWithUnits : IEquatable<RectWithUnits>
{
    #region Ctor

    /// <summary>
    /// Negative sizes throw, but zero is allowed, which Empty relies on.
    /// </summary>
    public RectWithUnits(Length centerX, Length centerY, Length sizeX, Length sizeY, Length2d offset = default)
    {
        if (sizeX < Length.Zero) throw new ArgumentOutOfRangeException("sizeX").AddData(sizeX, "sizeX");
        if (sizeY < Length.Zero) throw new ArgumentOutOfRangeException("sizeY").AddData(sizeY, "sizeY");

        Offset = offset;

        Center = new Length2d(centerX, centerY);
        Size = new Length2d(sizeX, sizeY);
        HalfSize = Size / 2.0d;
    }

    /// <summary>
    /// The anchor is used as the centre, not as a corner.
    /// </summary>
    public RectWithUnits(MelraLin.MotionCatalyst.DomainModel.Types.Length2d anchor, MelraLin.MotionCatalyst.DomainModel.Types.Length2d size, MelraLin.MotionCatalyst.DomainModel.Types.Length2d offset = default)
        : this(anchor.X, anchor.Y, size.X, size.Y, offset)
    {
    }

    /// <summary>
    /// THis constructor supports only axes-aligned rectangles,  pass rotated points to the GetMinAABB extension to get a simple AABB to pass here
    /// </summary>
    public RectWithUnits(params MelraLin.MotionCatalyst.DomainModel.Types.Length2d[] points)
    {
        Offset = default;
        if (points == null) throw new ArgumentNullException("points");
        if (points.Length != 4) throw new ArgumentException("Expecting 4 points", "points");

        var aabb = points.GetMinAABB();

        foreach (var p in points)
        {
            // Each point must hit the box's min or max exactly on both axes:
            // (0,0),(2,0),(2,1),(0,1) passes, while the corners of a tilted rectangle fall inside
            // the box's edges and throw.
            if ((p.X.Equals(aabb.MinX, Length.Zero) || p.X.Equals(aabb.MaxX, Length.Zero)) && (p.Y.Equals(aabb.MinY, Length.Zero) || p.Y.Equals(aabb.MaxY, Length.Zero)))
            { }
            else
            {
                throw new ArgumentException("This constructor supports only axes-aligned rectangles");
            }
        }

        Center = aabb.Center;
        Size = aabb.Size;

        // Unlike the first constructor, this one rejects zero width or height, so four equal
        // points throw here.
        if (this.Size.X.Meters <= 0 || this.Size.Y.Meters <= 0)
            throw new ArgumentOutOfRangeException("points", "Invalid size");

        HalfSize = Size / 2.0d;
    }

    #endregion Ctor

    public Length2d Center { get; }

    public Length2d Size { get; }

    public Length2d Offset { get; }

    /// <summary>
    /// Bounds come from the half size: a centre of 5 m with a size of 4 m gives MinX 3 m and MaxX 7
    /// m.
    /// </summary>
    public Length MinX => Center.X - HalfSize.X;

    public Length MaxX => Center.X + HalfSize.X;

    public Length MinY => Center.Y - HalfSize.Y;

    public Length MaxY => Center.Y + HalfSize.Y;

    public Length2d HalfSize { get; }

    /// <summary>
    /// The rectangle's four corner points
    /// </summary>
    public Length2d[] Points
    {
        get
        {
            // Builds a new array on each call, with corners ordered (+X,+Y), (-X,+Y), (-X,-Y),
            // (+X,-Y) relative to the centre.
            Length2d[] vertices =
            [
                Center + HalfSize, Center + new Length2d(-HalfSize.X.Meters, HalfSize.Y.Meters),
                Center + new Length2d(-HalfSize.X.Meters, -HalfSize.Y.Meters),
                Center + new Length2d(HalfSize.X.Meters, -HalfSize.Y.Meters)
            ];
            return vertices;
        }
    }

    /// <summary>
    /// Only Center and Size are compared, so two rectangles that differ only in Offset are equal.
    /// </summary>
    public bool Equals(RectWithUnits other)
    {
        if (!Center.Equals(other.Center))
        {
            return false;
        }

        return Size.Equals(other.Size);
    }

    public override bool Equals([NotNullWhen(true)] object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        return obj is RectWithUnits u && Equals(u);
    }

    public override int GetHashCode() => Center.GetHashCode() * 397 ^ Size.GetHashCode();

    public static bool operator ==(RectWithUnits left, RectWithUnits right) => left.Equals(right);

    public static bool operator !=(RectWithUnits left, RectWithUnits right) => !(left == right);

    public static RectWithUnits Empty => new(Length.Zero, Length.Zero, Length.Zero, Length.Zero, Length2d.Zero);

    /// <summary>
    /// The size comes from the bounding box of the turned corners, not from the old size, so the
    /// result stays axis-aligned; Offset is turned as well.
    /// </summary>
    public RectWithUnits Rotate(Angle rotationCCw)
    {
        var val = new RectWithUnits(Center.Rotate(rotationCCw), Array.ConvertAll(Points, p => p.Rotate(rotationCCw)).GetMinAABB().Size, Offset.Rotate(rotationCCw));
        return val;
    }

    public RectWithUnits RotateAround(Length2d anchor,Angle rotationCCw)
    {
        // Centre and corners turn about the anchor, but Offset goes through plain Rotate, just as
        // it does in Rotate.
        var val= new RectWithUnits(Center.RotateAround(anchor,rotationCCw), Array.ConvertAll(Points, p => p.RotateAround(anchor, rotationCCw)).GetMinAABB().Size, Offset.Rotate(rotationCCw));
        return val;
    }

    public RectWithUnits Move(Length2d newAnchor)
    {
        // newAnchor becomes the new centre, and Size and Offset are kept.
        var val = new RectWithUnits(newAnchor, this.Size, this.Offset);
        return val;
    }
}

public static class RectWithUnitsExtensions
{
    /// <summary>
    /// The tolerance rectangle's Center and Size act as inclusive per-axis limits: a tolerance
    /// centre of (0.1 m, 0.1 m) accepts centres exactly 0.1 m apart on each axis. Offset is not
    /// compared.
    /// </summary>
    public static bool AlmostEquals(this RectWithUnits a,RectWithUnits b, RectWithUnits tolerance)
    {
        var centersEqual = AlmostEqualLength2d(a.Center, b.Center, tolerance.Center);
        //not equal if any point differs too much
        var sizeEqual = AlmostEqualLength2d(a.Size, b.Size, tolerance.Size);
        return centersEqual && sizeEqual;
    }

    private static bool AlmostEqualLength(Length a, Length b, Length tolerance)
    {
        return (a - b).Abs() <= tolerance;
    }

    private static bool AlmostEqualLength2d(Length2d a, Length2d b, Length2d tolerance)
    {
        return AlmostEqualLength(a.X, b.X, tolerance.X) &&
               AlmostEqualLength(a.Y, b.Y, tolerance.Y);
    }
}
