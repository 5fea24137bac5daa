/*
 * Finds one axis-aligned bounding box around every corner point of a set of rectangles and derives
 * a normalized extent (MaxNormalizedX/Y) from it. One constructor fits that extent into an
 * available size with the aspect ratio kept, while the other scales it so the longer side equals a
 * size factor. Width, height and top-left for a single rectangle then come from passing its
 * corners through TransformX and TransformY.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Geometry;
using MelraLin.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MotionCatalyst.Present.ValueConverters
{
    public partial class PlateLayoutCoordinateCalculator
    {
        private const double MinNormalizedX = 0;
        private const double MinNormalizedY = 0;
        private readonly double _maxNormalizedX;
        private readonly double _maxNormalizedY;
        private readonly BoundingBoxLength _boundingBox;

        public PlateLayoutCoordinateCalculator(
            IEnumerable<RectWithUnits> boundEntries, Size availableSize)
        {
            var allPoints =
                boundEntries.SelectMany(entry => entry.Points);
            // One box encloses the points of all entries, so every later rectangle is measured
            // against the same frame.
            _boundingBox = allPoints.GetMinAABB();

            _maxNormalizedX = _boundingBox.Size.Millimeters.X;
            _maxNormalizedY = _boundingBox.Size.Millimeters.Y;

            // Example: a 200×100 mm box in 400×400 gives ratios 0.5 and 0.25, scale 2 and an
            // extent of 400×200. The larger ratio marks the tighter axis, so both axes fit.
            var xRatio = _maxNormalizedX / availableSize.Width;
            var yRatio = _maxNormalizedY / availableSize.Height;
            var scale = 1 / Math.Max(xRatio, yRatio);

            _maxNormalizedX = _maxNormalizedX * scale;
            _maxNormalizedY = _maxNormalizedY * scale;

            // A zero-size box makes both ratios 0 and the scale infinite, so 0 × ∞ is NaN before
            // this call.
            _maxNormalizedX = _maxNormalizedX.Sanitize(double.PositiveInfinity);
            _maxNormalizedY = _maxNormalizedY.Sanitize(double.PositiveInfinity);
        }


        public PlateLayoutCoordinateCalculator(IEnumerable<RectWithUnits> boundEntries, double sizeFactor)
        {
            var allPoints =
                boundEntries.SelectMany(entry => entry.Points);
            _boundingBox = allPoints.GetMinAABB();

            var xUnits = Math.Abs(_boundingBox.MaxX.Millimeters - _boundingBox.MinX.Millimeters);
            var yUnits = Math.Abs(_boundingBox.MaxY.Millimeters - _boundingBox.MinY.Millimeters);

            // Example: 300×150 mm with sizeFactor 10 gives X 10 and Y 5. Equal sides take the else
            // branch.
            if (xUnits > yUnits)
            {
                _maxNormalizedX = (sizeFactor * 1.0);
                _maxNormalizedY = (sizeFactor * yUnits / xUnits);
            }
            else
            {
                _maxNormalizedY = (sizeFactor * 1.0);
                _maxNormalizedX = (sizeFactor * xUnits / yUnits);
            }
        }

        public BoundingBoxLength BoundingBox => _boundingBox;

        public double MaxNormalizedX => _maxNormalizedX;

        public double MaxNormalizedY => _maxNormalizedY;

        /// <summary>
        /// Taking the absolute difference keeps the height non-negative whichever way TransformY
        /// orients the axis.
        /// </summary>
        public double CalculateHeight(RectWithUnits bounds)
        {
            var maxPoint = new Length2d(bounds.MaxX, bounds.MaxY);
            var minPoint = new Length2d(bounds.MinX, bounds.MinY);

            var maxYCoord = TransformY(maxPoint.Y);
            return Math.Abs(TransformY(minPoint.Y) - maxYCoord);
        }

        public Point CalculateTopLeft(RectWithUnits bounds)
        {
            // Both returned coordinates come from the rectangle's max corner.
            var maxPoint = new Length2d(bounds.MaxX, bounds.MaxY);

            var minX = TransformX(maxPoint.X);
            var maxY = TransformY(maxPoint.Y);
            return new Point(minX, maxY);
        }

        public double CalculateWidth(RectWithUnits bounds)
        {
            var maxPoint = new Length2d(bounds.MaxX, bounds.MaxY);
            var minPoint = new Length2d(bounds.MinX, bounds.MinY);

            var maxXCoord = TransformX(maxPoint.X);
            return Math.Abs(TransformX(minPoint.X) - maxXCoord);
        }
    }
}
