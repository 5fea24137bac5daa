/*
 * Holds an immutable axis-aligned rectangle as four UnitsNet Length bounds, derives its size and
 * midpoint on demand, and compares boxes by exact equality of all four bounds;
 * GeomExtensions.GetMinAABB builds one from a set of points.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.Utilities.Geometry;

public readonly struct BoundingBoxLength : IEquatable<BoundingBoxLength>
{
	public BoundingBoxLength(Length minX, Length maxX, Length minY, Length maxY)
	{
		MinX = minX;
		MaxX = maxX;
		MinY = minY;
		MaxY = maxY;
	}

	public Length MinX { get; }

	public Length MaxX { get; }

	public Length MinY { get; }

	public Length MaxY { get; }

	/// <summary>
	/// Takes absolute differences in meters, so swapped bounds still give a non-negative size; MinX
	/// 1 m and MaxX 3 m give a width of 2 m.
	/// </summary>
	public Length2d Size => new(System.Math.Abs(MaxX.Meters - MinX.Meters), System.Math.Abs(MaxY.Meters - MinY.Meters));

	public Length2d Center => new(0.5 * (MinX + MaxX), 0.5 * (MinY + MaxY));

	public bool Equals(BoundingBoxLength other)
	{
		return MinX.Equals(other.MinX, Length.Zero) && MaxX.Equals(other.MaxX, Length.Zero)
		                                                          && MinY.Equals(other.MinY, Length.Zero) &&
		                                                          MaxY.Equals(other.MaxY, Length.Zero);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
		{
			return false;
		}

		if (obj is BoundingBoxLength length)
		{
			return Equals(length);
		}

		return false;
	}

	public override int GetHashCode()
	{
		return HashCode.Combine(MinX, MaxX, MinY, MaxY);
	}
}
