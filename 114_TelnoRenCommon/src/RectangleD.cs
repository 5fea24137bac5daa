using System;

namespace TelnoRen.Common
{
    /// <summary>
    /// The corners are computed once in the constructor. The fields are public, so later changing
    /// Width or TopLeft does not move the other corners. Bottom has the larger Y, so the y axis
    /// points down.
    /// </summary>
    public struct RectangleD
    {
        public PointD TopLeft;
        public PointD TopRight;
        public PointD BottomLeft;
        public PointD BottomRight;

        public double Width;
        public double Height;

        /// <summary>
        /// Create a rectangle from the specified top left location, width and height
        /// </summary>
        /// <param name="topLeft">The top left point of the rectangle</param>
        /// <param name="width">The width of the rectangle</param>
        /// <param name="height">The height of the rectangle</param>
        public RectangleD(PointD topLeft, double width, double height)
        {
            if(width < 0)
                throw new ArgumentException("width must be non-negative");

            if (height < 0)
                throw new ArgumentException("height must be non-negative");

            TopLeft = topLeft; 
            TopRight = topLeft + new PointD(width, 0);
            BottomLeft = topLeft + new PointD(0, height);
            // Example: top left (2, 3), width 4 and height 1 give bottom right (6, 4) and centre
            // (4, 3.5).
            BottomRight = topLeft + new PointD(width, height);

            Width = width;
            Height = height;
        }

        public PointD Centre
        {
            get { return TopLeft + new PointD(Width/2, Height/2); }
        }
    }
}
