/*
 * Finds the smallest axis-aligned box around a sequence of 2D points in one pass, keeping each
 * bound null until the first point sets it.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.Utilities.Geometry;

public static class GeomExtensions
{
	public static BoundingBoxLength GetMinAABB(this IEnumerable<Length2d> points)
	{
		Length? minX = null;
		Length? maxX = null;
		Length? minY = null;
		Length? maxY = null;

		var isEmpty = true;
		foreach (var point in points)
		{
			isEmpty = false;
			if (minX is null || point.X < minX)
			{
				minX = point.X;
			}

			if (maxX is null || point.X > maxX)
			{
				maxX = point.X;
			}

			if (minY is null || point.Y < minY)
			{
				minY = point.Y;
			}

			if (maxY is null || point.Y > maxY)
			{
				maxY = point.Y;
			}
		}

		// An empty sequence yields the default box rather than throwing.
		if (isEmpty) return default;

		return new BoundingBoxLength(minX!.Value, maxX!.Value, minY!.Value, maxY!.Value);
	}
}
