using System;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// An axis-aligned rectangle. Y grows upward: Top is the larger Y and Bottom the smaller.
    /// Only the bottom-left and top-right corners are stored.
    /// </summary>
    public struct SIRectangle : ISIRectangle
    {
        /// <summary>
        /// A rectangle from a corner and a size: (1,2) with width 3 and height 4 gives corners
        /// (1,2) and (4,6). A negative width or height reaches to the other side of p1.
        /// </summary>
        public SIRectangle(SIDistance2D p1, SIDistance width, SIDistance height)
            : this(p1, p1 + new SIDistance2D(width, height))
        {
        }

        /// <summary>
        /// Any two opposite corners may be passed in either order: each axis is sorted, so
        /// BottomLeft never exceeds TopRight and Width and Height are never negative.
        /// </summary>
        public SIRectangle(SIDistance2D p1, SIDistance2D p2) : this()
        {
            BottomLeft = SIDistance2D.FromMeters(Math.Min(p1.X.Meters, p2.X.Meters),
                Math.Min(p1.Y.Meters, p2.Y.Meters));
            TopRight = SIDistance2D.FromMeters(Math.Max(p1.X.Meters, p2.X.Meters),
                Math.Max(p1.Y.Meters, p2.Y.Meters));
        }

        public SIDistance2D BottomLeft { get; }

        public SIDistance2D TopRight { get; }

        public SIDistance Left
        {
            get { return BottomLeft.X; }
        }

        public SIDistance Right
        {
            get { return TopRight.X; }
        }

        public SIDistance Top
        {
            get { return TopRight.Y; }
        }

        public SIDistance Bottom
        {
            get { return BottomLeft.Y; }
        }

        public SIDistance Width
        {
            get { return TopRight.X - BottomLeft.X; }
        }

        public SIDistance Height
        {
            get { return TopRight.Y - BottomLeft.Y; }
        }

        public SIDistance2D Dimensions
        {
            get { return new SIDistance2D(Width, Height); }
        }

        public SIDistance2D TopLeft
        {
            get { return new SIDistance2D(Left, Top); }
        }

        public SIDistance2D BottomRight
        {
            get { return new SIDistance2D(Right, Bottom); }
        }

        /// <summary>
        /// Midpoint of the two corners: (0,0)-(4,2) gives (2,1).
        /// </summary>
        public SIDistance2D Centre
        {
            get { return BottomLeft + (TopRight - BottomLeft) / 2.0; }
        }

        /// <summary>
        /// Each margin moves its own edge inward. (0,0)-(10,10) with left 1, top 2, right 3,
        /// bottom 4 gives (1,4)-(7,8).
        /// </summary>
        public static SIRectangle Crop(SIRectangle r, SIMargins margins)
        {
            return new SIRectangle(
                new SIDistance2D(r.Left + margins.Left, r.Bottom + margins.Bottom),
                new SIDistance2D(r.Right - margins.Right, r.Top - margins.Top));
        }

        /// <summary>
        /// Treats the size as a rectangle anchored at the origin before cropping.
        /// </summary>
        public static SIRectangle Crop(SIDistance2D size, SIMargins margins)
        {
            return Crop(new SIRectangle(SIDistance2D.Zero, size), margins);
        }
    }
}
