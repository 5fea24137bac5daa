/*
 * Holds the crop amount for each edge in source pixels, plus the pad colour, and derives the
 * resulting frame size and rectangle from a source size.
 */
using SharpDX;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using Color = System.Drawing.Color;
using RectangleF = SharpDX.RectangleF;

namespace MelraLin.Video.Filtering.DirectX.Effects;

public readonly record struct CropParameters
{
	public double CropBottom { get; init; }

	public double CropTop { get; init; }

	public double CropRight { get; init; }

	public double CropLeft { get; init; }

	public Color PadColor { get; init; }

	public SizeF CalculateOutputSize(Size srcSize)
	{
		var newWidth = (float)(srcSize.Width - CropRight - CropLeft);
		var newHeight = (float)(srcSize.Height - CropTop - CropBottom);
		// Each side is clamped to at least 1, so a 100-wide source with CropLeft 80 and CropRight
		// 30 yields width 1. Negative crops enlarge the frame.
		var outputSize = new SizeF(newWidth.Clamp(1, int.MaxValue), newHeight.Clamp(1, int.MaxValue));
		return outputSize;
	}

	public Size CalculateOutputSizeInt(Size srcSize)
	{
		var outputSize = CalculateOutputSize(srcSize);
		return new Size((int)outputSize.Width, (int)outputSize.Height);
	}

	public RectangleF CalculateOutputRect(Size srcSize)
	{
		var outputSize = CalculateOutputSize(srcSize);
		return new RectangleF((float)CropLeft, (float)CropBottom, outputSize.Width, outputSize.Height);
	}
}
