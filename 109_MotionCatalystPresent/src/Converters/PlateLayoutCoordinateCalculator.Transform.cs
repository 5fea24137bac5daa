using UnitsNet;

namespace MotionCatalyst.Present.Converters;

public sealed partial class PlateLayoutCoordinateCalculator
{
	/// <summary>
	/// Maps a physical X inside the bounding box onto MinNormalizedX..MaxNormalizedX, mirrored: the
	/// bounding box's maximum X lands on MinNormalizedX (CalculateTopLeft builds the corner from the
	/// maximum X and Y). A zero-wide bounding box gives NaN, which the callers sanitize.
	/// </summary>
	private double TransformX(Length x)
	{
		var fraction = (_boundingBox.MaxX.Millimeters - x.Millimeters) / (_boundingBox.MaxX.Millimeters - _boundingBox.MinX.Millimeters);
		return MinNormalizedX + fraction * (_maxNormalizedX - MinNormalizedX);
	}

	/// <summary>
	/// Maps a physical Y onto MinNormalizedY..MaxNormalizedY, flipped: the bounding box's maximum Y
	/// lands on MinNormalizedY, the top of the screen.
	/// </summary>
	private double TransformY(Length y)
	{
		var fraction = (_boundingBox.MaxY.Millimeters - y.Millimeters) / (_boundingBox.MaxY.Millimeters - _boundingBox.MinY.Millimeters);
		return MinNormalizedY + fraction * (_maxNormalizedY - MinNormalizedY);
	}
}
