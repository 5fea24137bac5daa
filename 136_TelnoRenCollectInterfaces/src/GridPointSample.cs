/*
 * Describes one cell of a sample grid: its row and column, a non-negative value, the cell's
 * rectangle, and that rectangle's centre as its position.
 */
using System;

using TelnoRen.Common.Units;

namespace TelnoRen.Collect.Interfaces
{
    public struct GridPointSample
    {
        public int Value;
        public int Row;
        public int Column;
        public SIDistance2D Position;
        public SIRectangle Bounds;

        public GridPointSample(SIRectangle rect, int row, int column, int value)
            : this()
        {
            if (rect == null)
            {
                throw new ArgumentNullException("rect");
            }

            if (row < 0)
            {
                throw new ArgumentException("Can't be negative", "row");
            }

            if (column < 0)
            {
                throw new ArgumentException("Can't be negative", "column");
            }

            // Negative values are stored as zero instead of being rejected, so a value of -5
            // becomes 0; negative row or column indices throw instead.
            if (value < 0)
            {
                value = 0;
            }

            this.Bounds = rect;
            this.Position = rect.Centre;
            this.Row = row;
            this.Column = column;
            this.Value = value;
        }
    }
}
