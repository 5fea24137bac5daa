/*
 * Lays children out in equal cells, choosing the column count from the available width and the
 * widest child, then adding as many rows as needed. MeasureOverride stores columns, rows and the
 * tallest child height in fields, and ArrangeOverride reads them, so arranging relies on a prior
 * measure pass.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace MelraLin.WpfFramework.Controls
{
    //
    // Summary:
    //     Provides a panel that will lay the children out in a grid where all the columns
    //     and rows are of uniform size and where the number of rows and columns is sized
    //     to constantly fill the space all children in the grid with no margin.
    public sealed class ResponsiveUniformGrid : Panel
    {
        private int _rows;

        private int _columns;

        /// <summary>
        /// Tallest child height from the last measure pass, used as every row's height when
        /// arranging.
        /// </summary>
        private double _maxDesiredHeight;

        protected override Size MeasureOverride(Size constraint)
        {
            double maxDesiredWidth = 0.0;
            _maxDesiredHeight = 0.0;
            if (base.Children.Count > 0)
            {
                Size availableSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
                foreach (UIElement child in base.Children)
                {
                    child.Measure(availableSize);
                    Size desiredSize = child.DesiredSize;
                    if (maxDesiredWidth < desiredSize.Width)
                    {
                        maxDesiredWidth = desiredSize.Width;
                    }

                    if (_maxDesiredHeight < desiredSize.Height)
                    {
                        _maxDesiredHeight = desiredSize.Height;
                    }
                }

                // If the width is unbounded, _columns keeps its value from the previous pass. For
                // example, width 500 and widest child 120 give 4.16, which truncates to 4 columns.
                if (!double.IsInfinity(constraint.Width))
                {
                    _columns = (int)Math.Truncate(constraint.Width / maxDesiredWidth);
                }

                if (_columns == 0)
                {
                    _columns = 1;
                }

                // This is ceiling division: 10 children in 4 columns truncate to 2 rows, and since
                // 10 > 8 a third row is added.
                _rows = (int)Math.Truncate((double)base.Children.Count / _columns);
                if (base.Children.Count > _rows * _columns)
                {
                    _rows++;
                }
            }

            return new Size(maxDesiredWidth * _columns, _maxDesiredHeight * _rows);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Rect finalRect = new Rect(0.0, 0.0, finalSize.Width / _columns, _maxDesiredHeight);
            double width = finalRect.Width;
            // Wrapping one unit early lets summed fractional widths, such as three cells of 100/3,
            // still reach the row end.
            double wrapX = finalSize.Width - 1.0;
            foreach (UIElement child in base.Children)
            {
                child.Arrange(finalRect);
                // Collapsed children are arranged but take no cell, so the next child gets the
                // same slot.
                if (child.Visibility != Visibility.Collapsed)
                {
                    finalRect.X += width;
                    if (finalRect.X >= wrapX)
                    {
                        finalRect.Y += finalRect.Height;
                        finalRect.X = 0.0;
                    }
                }
            }

            return finalSize;
        }
    }
}
