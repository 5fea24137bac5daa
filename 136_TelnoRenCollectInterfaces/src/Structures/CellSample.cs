/*
 * Immutable pressure reading for one grid cell; a negative row or column throws, while a negative
 * value is clamped, e.g. -5 is stored as 0.
 */
using System;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public class CellSample
    {
        public readonly int Value;
        public readonly int Row;
        public readonly int Column;

        public CellSample(int row, int column, int value)
        {
            if (row < 0) throw new ArgumentException("Can't be negative", "row");
            if (column < 0) throw new ArgumentException("Can't be negative", "column");
            if (value < 0) value = 0;

            Row = row;
            Column = column;
            Value = value;
        }
    }
}
