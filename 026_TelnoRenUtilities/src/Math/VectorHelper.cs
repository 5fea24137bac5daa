using System;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Utilities.Math;

public static class VectorHelper
{
	public static double GetAngle(Vector3 vector1, Vector3 vector2)
	{
		var n1 = vector1.Normalize();
		var n2 = vector2.Normalize();
		// The clamp guards against rounding pushing the dot product slightly outside [-1, 1],
		// which would make Acos return NaN.
		return System.Math.Acos(n1.Dot(n2).Clamp(-1.0, 1.0));
	}

	// Projects v onto the reference vector
	public static double Project(Vector2 v, Vector2 reference)
	{
		if (reference.Length() < 1E-06)
		{
			return 0;
		}

		return v.Dot(reference) / reference.Length();
	}

	public static double Project(Vector3 v, Vector3 reference)
	{
		if (reference.Length() < 1E-06)
		{
			return 0;
		}

		return v.Dot(reference) / reference.Length();
	}

	/// <summary>
	/// Rotates v 90 degrees clockwise; it is the negation of the left normal, without normalizing.
	/// </summary>
	public static Vector2 CrossProduct(Vector2 v)
	{
		return new Vector2(v.Y, -v.X);
	}

	/// <summary>
	///     Transform a vector from the world coordinate system to an arbitrary coordinate system
	/// </summary>
	/// <param name="v">The vector to transform</param>
	/// <param name="fromCoordinateSystem">The transform vector</param>
	public static Vector3 MapToWorld(Vector3 v, Matrix fromCoordinateSystem)
	{
		// Inverts the given matrix before transforming.
		var transformMatrix = Matrix.Invert(fromCoordinateSystem);
		return v.Transform(transformMatrix);
	}

	public static Vector2 GetNormalLeft(Vector2 v)
	{
		var leftNormal = new Vector2(-v.Y, v.X);
		// The result of Normalize is discarded, so this relies on it mutating the local.
		leftNormal.Normalize();
		return leftNormal;
	}

	public static Vector2 GetNormalRight(Vector2 v)
	{
		return -GetNormalLeft(v);
	}

	/// <summary>
	/// Distance of the point p from the infinite line through a and b; never negative. When a
	/// and b coincide, the distance from p to a.
	/// </summary>
	public static double GetDistanceOfPointToLine(Vector2 p, Vector2 a, Vector2 b)
	{
		var line = b - a;
		var length = line.Length();
		if (length < 1E-12)
		{
			return (p - a).Length();
		}

		var toPoint = p - a;
		return System.Math.Abs(line.X * toPoint.Y - line.Y * toPoint.X) / length;
	}
}
