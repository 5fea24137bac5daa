using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Geometry;
using System.Windows;

namespace MotionCatalyst.Present.Utilities;

/// <summary>
/// Maps force-plate coordinates in meters to WPF pixels, with the area center at the render center
/// and both axes flipped.
/// </summary>
internal static class PixelHelper
{
    /// <summary>
    /// Convert a Unit-Vector to the corresponding Pixel location within a
    /// RenderSize (made up of WIDTH in PIXELS x HEIGHT in PIXELS). To do the conversion,
    /// we must know the size of the two-dimensional area being measured. The AREA Size above
    /// is made up of WIDTH in METERS and HEIGHT in METERS. Upon completion we will
    /// have successfully translated a location in FORCE-SPACE into a location in
    /// SCREEN-SPACE.
    /// </summary>
    /// <param name="positionRelativeToAreaCenter">The UnitVector to convert to a Pixel</param>
    /// <param name="areaRect">The two dimensional area of measurement</param>
    internal static Point PositionToPixels(this Length2d positionRelativeToAreaCenter, RectWithUnits areaRect, Size renderSize)
    {
        // Set up by anchoring the point relative to an origin in the bottom-left of the area
        var originRelativeY = positionRelativeToAreaCenter.X.Meters - areaRect.Offset.X.Meters;
        // Values are in meters relative to the area offset; a zero area size gives infinite or NaN
        // pixels below.
        var originRelativeX = positionRelativeToAreaCenter.Y.Meters - areaRect.Offset.Y.Meters;

        var halfWidth = renderSize.Width * 0.5d;
        var halfHeight = renderSize.Height * 0.5d;

        // Example: area 2 m wide, render 400 px, 0.5 m from offset: x = 200 + 0.25 × 400 = 300,
        // flipped to 400 − 300 = 100.
        var x = halfWidth + (originRelativeY / areaRect.Size.X.Meters) * renderSize.Width;
        var y = halfHeight + (originRelativeX / areaRect.Size.Y.Meters) * renderSize.Height;

        // Flip the result vertically and horizontally since WPF point (0,0) starts
        // in the upper left of the device 
        return new Point(
            renderSize.Width - x,
            renderSize.Height - y);
    }

    /// <summary>
    /// Same mapping as PositionToPixels, applied to both corners of a rectangle.
    /// </summary>
    public static Rect BoundsToPixelRect(this SIRectangle boundsRelativeToArea, RectWithUnits area, Size renderSize)
    {
        var halfWidth = renderSize.Width * 0.5d;
        var halfHeight = renderSize.Height * 0.5d;

        // Example: 400 px over a 2 m area gives 200 px per meter.
        var pixelsPerMeterX = renderSize.Width / area.Size.X.Meters;
        var pixelsPerMeterY = renderSize.Height / area.Size.Y.Meters;

        var bottomLeftOriginRelativeMetersX = boundsRelativeToArea.BottomLeft.X.Meters - area.Offset.X.Meters;
        var bottomLeftOriginRelativeMetersY = boundsRelativeToArea.BottomLeft.Y.Meters - area.Offset.Y.Meters;

        var xPixelsRelativeToAreaCenter = bottomLeftOriginRelativeMetersX * pixelsPerMeterX;
        var yPixelsRelativeToAreaCenter = bottomLeftOriginRelativeMetersY * pixelsPerMeterY;

        var xPixelsRelativeToRenderCenter = xPixelsRelativeToAreaCenter + halfWidth;
        var yPixelsRelativeToRenderCenter = yPixelsRelativeToAreaCenter + halfHeight;

        // Flip the result vertically and horizontally since WPF point (0,0) starts at the upper left of the device 
        var bottomLeftPixels = new Point(renderSize.Width - xPixelsRelativeToRenderCenter, renderSize.Height - yPixelsRelativeToRenderCenter);

        var topRightOriginRelativeMetersX = boundsRelativeToArea.TopRight.X.Meters - area.Offset.X.Meters;
        var topRightOriginRelativeMetersY = boundsRelativeToArea.TopRight.Y.Meters - area.Offset.Y.Meters;

        var xtopRightPixelsRelativeToAreaCenter = topRightOriginRelativeMetersX * pixelsPerMeterX;
        var ytopRightPixelsRelativeToAreaCenter = topRightOriginRelativeMetersY * pixelsPerMeterY;

        var xtopRightPixelsRelativeToRenderCenter = xtopRightPixelsRelativeToAreaCenter + halfWidth;
        var ytopRightPixelsRelativeToRenderCenter = ytopRightPixelsRelativeToAreaCenter + halfHeight;

        var topRightPixels = new Point(renderSize.Width - xtopRightPixelsRelativeToRenderCenter,
        renderSize.Height - ytopRightPixelsRelativeToRenderCenter); // same reason above

        // Rect(Point, Point) builds the smallest rect containing both points, so the flipped
        // corners still give a positive width and height.
        return new Rect(bottomLeftPixels, topRightPixels);
    }
}
