/*
 * Describes a crop-and-scale warp that maps a source box onto an output size, with a background
 * color. The box can be given as a rectangle, edge values, a four-element array or a ready matrix.
 * All box forms end in the edge constructor, which builds a scale-plus-translation matrix with no
 * rotation or shear.
 */
using System.Drawing;
using MelraLin.Utils.Types;
using System.Numerics;
using Size = MelraLin.Utils.Types.Size;
namespace MelraLin.Video.Core;
public sealed record VideoWarpAffineTransformFilter
{
	public VideoWarpAffineTransformFilter(RectangleF bbox, Size outputSize, Color backgroundColor)
		: this(BBoxToLTRB(bbox), outputSize, backgroundColor)
	{
	}

	public VideoWarpAffineTransformFilter(float left, float top, float right, float bottom, Size outputSize, Color backgroundColor)
	{
		OutputSize = outputSize;
		BackgroundColor = backgroundColor;
		CalculateWarpAffineParameters(left, top, right, bottom, outputSize, out double sx, out double sy, out double tx, out double ty);
		WarpMatrix = new Matrix3x2((float)sx, 0,
		0, (float)sy,
		(float)tx, (float)ty);
	}

	public VideoWarpAffineTransformFilter(float[] LTRB, Size outputSize, Color backgroundColor)
		: this(LTRB[0], LTRB[1], LTRB[2], LTRB[3], outputSize, backgroundColor)
	{
	}

	public VideoWarpAffineTransformFilter(Matrix3x2 warpMatrix, Size outputSize, Color backgroundColor)
	{
		WarpMatrix = warpMatrix;
		OutputSize = outputSize;
		BackgroundColor = backgroundColor;
	}

	public Color BackgroundColor { get; }
	public Size OutputSize { get; }
	public Matrix3x2 WarpMatrix { get; set; }

	/// <summary>
	/// The terms simplify to tx = -left*sx and ty = -top*sy, so the box's left and right edges land
	/// on output columns 0 and Width-1. For example, left 100, right 300 and an output width of 201
	/// give sx 1 and tx -100. This needs right &gt; left and bottom &gt; top.
	/// </summary>
	public static void CalculateWarpAffineParameters(double left, double top, double right, double bottom, Size outputSize, out double sx, out double sy, out double tx, out double ty)
	{
		double cx = (left + right) / 2f;
		double cy = (top + bottom) / 2f;
		double w = right - left;
		double h = bottom - top;

		double w2 = cx * 2;
		double h2 = cy * 2;

		sx = (outputSize.Width - 1) / w;
		sy = (outputSize.Height - 1) / h;
		tx = sx * (-0.5 * w2 + 0.5 * w);
		ty = sy * (-0.5 * h2 + 0.5 * h);
	}

	static float[] BBoxToLTRB(RectangleF bbox)
	{
		return [bbox.X, bbox.Y, bbox.X + bbox.Width, bbox.Y + bbox.Height];
	}
}
