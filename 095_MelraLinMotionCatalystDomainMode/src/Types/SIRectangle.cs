/*
 * Immutable rectangle stored as two UnitsNet Length2d corners; its edges, size, center and other
 * corner points are derived from them on each read. The static factories build both corners from
 * one anchor point plus a width and height, from two points, or by shrinking an existing rectangle
 * with SIMargins. The point-based factories always put the larger x in BottomLeft and the larger y
 * in TopRight. So Left is numerically at least Right, and Width = Left - Right stays non-negative
 * for a non-negative width.
 */
using System.Diagnostics;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Types;

[DebuggerDisplay("{Width} {Height} ({Left} {Top} {Right} {Bottom})")]
public readonly struct SIRectangle
{
	public Length2d TopRight { get; }
	public Length2d BottomLeft { get; }

	public Length Top => TopRight.Y;
	public Length Bottom => BottomLeft.Y;
	public Length Left => BottomLeft.X;
	public Length Right => TopRight.X;

	public Length2d Dimensions => new(Width, Height);
	/// <summary>
	/// Example: FromCentered((0,0), 4, 2) gives Left 2, Right -2, Top 1 and Bottom -1, so Width is
	/// 4 and Height is 2.
	/// </summary>
	public Length Width => Left - Right;
	public Length Height => Top - Bottom;

	public Length2d Center => BottomLeft + ((TopRight - BottomLeft) / 2);

	public Length2d TopLeft => BottomLeft + new Length2d(Length.Zero, Height);
	/// <summary>
	/// Adding half the width to Right lands on the horizontal center because Right holds the
	/// smaller x; BottomCenter reaches the same x by subtracting half the width from Left.
	/// </summary>
	public Length2d TopCenter => TopRight + new Length2d(Width / 2, Length.Zero);

	public Length2d BottomRight => TopRight - new Length2d(Length.Zero, Height);
	public Length2d BottomCenter => BottomLeft - new Length2d(Width / 2, Length.Zero);

	public static SIRectangle Zero => default;

	public static SIRectangle FromBottomRight(Length2d p1, Length width, Length height)
	{
		var l = p1.X + width;
		var r = p1.X;
		var top = p1.Y + height;
		var b = p1.Y;
		var blTemp = new Length2d(r, top);
		var trTemp = new Length2d(l, b);
		return new SIRectangle(blTemp, trTemp);
	}

	public static SIRectangle FromBottomLeft(Length2d p1, Length width, Length height)
	{
		var l = p1.X;
		var r = p1.X - width;
		var top = p1.Y + height;
		var b = p1.Y;
		var blTemp = new Length2d(r, top);
		var trTemp = new Length2d(l, b);
		return new SIRectangle(blTemp, trTemp);
	}

	public static SIRectangle FromCentered(Length2d p1, Length width, Length height)
	{
		var l = p1.X + width / 2;
		var r = p1.X - width / 2;
		var top = p1.Y + height / 2;
		var b = p1.Y - height / 2;
		var blTemp = new Length2d(r, top);
		var trTemp = new Length2d(l, b);
		return new SIRectangle(blTemp, trTemp);
	}

	/// <summary>
	/// The first argument becomes TopRight; the factories pass their blTemp point here, so TopRight
	/// carries the right edge and the top edge.
	/// </summary>
	private SIRectangle(Length2d topRight, Length2d bottomLeft)
	{
		TopRight = topRight;
		BottomLeft = bottomLeft;
	}

	/// <summary>
	/// Moves each edge inward by its margin. With Left 2, Right -2, Top 1, Bottom -1 and 0.5 on
	/// every side, the result has Left 1.5, Right -1.5, Top 0.5 and Bottom -0.5, so Width 3 and
	/// Height 1.
	/// </summary>
	public static SIRectangle Crop(SIRectangle r, SIMargins margins)
	{
		var left = r.Left - margins.Left;
		var right = r.Right + margins.Right;
		var top = r.Top - margins.Top;
		var bottom = r.Bottom + margins.Bottom;
		var blTemp = new Length2d(right, top);
		var trTemp = new Length2d(left, bottom);
		return new SIRectangle(blTemp, trTemp);
	}

	public SIRectangle Crop(SIMargins margins)
	{
		return Crop(this, margins);
	}

	/// <summary>
	/// Orders the coordinates by their value in meters, so the points may be any two opposite
	/// corners given in either order.
	/// </summary>
	public static SIRectangle FromPoints(in Length2d p1, in Length2d p2)
	{
		var l = Math.Min(p1.X.Meters, p2.X.Meters);
		var t = Math.Max(p1.Y.Meters, p2.Y.Meters);
		var r = Math.Max(p1.X.Meters, p2.X.Meters);
		var b = Math.Min(p1.Y.Meters, p2.Y.Meters);
		var blTemp = new Length2d(l, t);
		var trTemp = new Length2d(r, b);
		return new SIRectangle(blTemp, trTemp);
	}

	public static SIRectangle FromTopRight(Length2d p1, Length width, Length height)
	{
		var l = p1.X + width;
		var r = p1.X;
		var top = p1.Y;
		var b = p1.Y - height;
		var blTemp = new Length2d(r, top);
		var trTemp = new Length2d(l, b);
		return new SIRectangle(blTemp, trTemp);
	}

	public static SIRectangle FromTopLeft(Length2d p1, Length width, Length height)
	{
		var l = p1.X;
		var r = p1.X - width;
		var top = p1.Y;
		var b = p1.Y - height;
		var blTemp = new Length2d(r, top);
		var trTemp = new Length2d(l, b);
		return new SIRectangle(blTemp, trTemp);
	}
}
