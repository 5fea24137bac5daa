/*
 * Holds the result of rendering one frame: left, right and common drawing groups, plus a current
 * point and a left and a right label for it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine
{
    public class FrameArt
    {
        public FrameArt(DrawingGroup left, DrawingGroup right, DrawingGroup common, string currentPointLeftLabel, string currentPointRightLabel, Point currentPoint)
        {
            // Only Left is checked for null, so readers of Right, Common and the labels must allow
            // for null values.
            Left = left ?? throw new ArgumentNullException(nameof(left));
            Right = right;
            CurrentPointLeftLabel = currentPointLeftLabel;
            CurrentPointRightLabel = currentPointRightLabel;
            CurrentPoint = currentPoint;
            Common = common;
        }

        public DrawingGroup Left { get; }
        public DrawingGroup Right { get; }
        public DrawingGroup Common { get; }
        public string CurrentPointLeftLabel { get; }
        public string CurrentPointRightLabel { get; }
        public Point CurrentPoint { get; }
    }
}
