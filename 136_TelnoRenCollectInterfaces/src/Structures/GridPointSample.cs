/*
 * Holds one reading from a pressure grid cell together with its row, column, area and the centre
 * of that area.
 */
using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.Interfaces.Structures
{

    public struct GridPointSample
    {
        public int Value;
        public int Row;
        public int Column;

        public SIDistance2D Position;
        public SIRectangle Bounds;

        public GridPointSample(SIRectangle rect, int row, int column, int value)
        {
            if (row < 0)
                throw new ArgumentException("Can't be negative", "row");
            if (column < 0)
                throw new ArgumentException("Can't be negative", "column");
            // Negative readings are clamped rather than rejected: a value of -5 is stored as 0,
            // while a negative row or column throws.
            if (value < 0)
                value = 0;


            Bounds = rect;
            Position = rect.Centre;
            Row = row;
            Column = column;
            Value = value;
        }
    }

}
