/*
 * Places rectangles measured in millimetres on a display area scaled from the bounding box that
 * encloses every point of every entry. Each constructor builds that box and sets the two
 * normalized maxima: one fits the box into a given available size, and the other scales it by
 * aspect ratio against a size factor. After construction, the Calculate methods pass one
 * rectangle's corner coordinates through TransformX and TransformY. Build one instance per set of
 * entries, then query it once for each entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using Math = System.Math;

namespace MotionCatalyst.Present.Converters;

public sealed partial class PlateLayoutCoordinateCalculator
{
	// Minimum X value based on all unselected locator values.
	private const double MinNormalizedX = 0;

	// Minimum Y value based on all unselected locator values.
	private const double MinNormalizedY = 0;

	private readonly double _maxNormalizedX;

	private readonly double _maxNormalizedY;

	private readonly BoundingBoxLength _boundingBox;

	public PlateLayoutCoordinateCalculator(IEnumerable<RectWithUnits> boundEntries, Size availableSize)
	{
		var allEntryPoints = boundEntries.SelectMany(entry => entry.Points);
		_boundingBox = allEntryPoints.GetMinAABB();

		// Maximum X value for all locators.
		_maxNormalizedX = _boundingBox.Size.Millimeters.X;

		// Maximum Y value for all locators.
		_maxNormalizedY = _boundingBox.Size.Millimeters.Y;

		// Takes the larger of the two scales so that both axes fit. For example, a 200×100 mm box
		// in a 400×400 area gives scales of 0.5 and 0.25, a zoom of 2, and maxima of 400 and 200.
		var xScale = _maxNormalizedX / availableSize.Width;
		var yScale = _maxNormalizedY / availableSize.Height;
		var zoomFactor = 1.0 / Math.Max(xScale, yScale);

		_maxNormalizedX *= zoomFactor;
		_maxNormalizedY *= zoomFactor;

		// Set the boundary values to infinity if the size limit is zero.
		_maxNormalizedX = _maxNormalizedX.Sanitize(double.PositiveInfinity);
		_maxNormalizedY = _maxNormalizedY.Sanitize(double.PositiveInfinity);
	}

	public PlateLayoutCoordinateCalculator(IEnumerable<RectWithUnits> boundEntries, double sizeFactor)
	{
		var allEntryPoints = boundEntries.SelectMany(entry => entry.Points);
		_boundingBox = allEntryPoints.GetMinAABB();

		// Maximum X and Y values for all locators based on aspect ratio of the bounding box.
		var xPower2 = Math.Abs(_boundingBox.MaxX.Millimeters - _boundingBox.MinX.Millimeters);
		var yPower2 = Math.Abs(_boundingBox.MaxY.Millimeters - _boundingBox.MinY.Millimeters);

		// Maps the longer span to sizeFactor and the shorter span in proportion. For example,
		// spans of 300 and 150 with sizeFactor 10 give X=10 and Y=5. Equal spans take the else
		// branch, and both maxima become sizeFactor.
		if (xPower2 > yPower2)
		{
			_maxNormalizedX = sizeFactor * 1;
			_maxNormalizedY = sizeFactor * yPower2 / xPower2;
		}
		else
		{
			_maxNormalizedY = sizeFactor * 1;
			_maxNormalizedX = sizeFactor * xPower2 / yPower2;
		}
	}

	public BoundingBoxLength BoundingBox => _boundingBox;

	public double MaxNormalizedX => _maxNormalizedX;

	public double MaxNormalizedY => _maxNormalizedY;

	/// <summary>
	/// Takes the absolute difference of the transformed minimum and maximum Y, so the result is
	/// never negative whatever direction TransformY runs.
	/// </summary>
	public double CalculateHeight(RectWithUnits bounds)
	{
		var bottomRight = new Length2d(bounds.MaxX, bounds.MaxY);
		var topLeft = new Length2d(bounds.MinX, bounds.MinY);
		var bottomRightY = TransformY(bottomRight.Y);
		var height = Math.Abs(TransformY(topLeft.Y) - bottomRightY);
		return height;
	}

	/// <summary>
	/// Builds the point from the transformed MaxX and MaxY of the bounds.
	/// </summary>
	public Point CalculateTopLeft(RectWithUnits bounds)
	{
		var bottomRight = new Length2d(bounds.MaxX, bounds.MaxY);
		var bottomRightX = TransformX(bottomRight.X);
		var bottomRightY = TransformY(bottomRight.Y);
		return new Point(bottomRightX, bottomRightY);
	}

	/// <summary>
	/// Works like CalculateHeight on the X axis: the absolute difference of the transformed minimum
	/// and maximum X.
	/// </summary>
	public double CalculateWidth(RectWithUnits bounds)
	{
		var bottomRight = new Length2d(bounds.MaxX, bounds.MaxY);
		var topLeft = new Length2d(bounds.MinX, bounds.MinY);
		var bottomRightX = TransformX(bottomRight.X);
		var width = Math.Abs(TransformX(topLeft.X) - bottomRightX);
		return width;
	}
}
