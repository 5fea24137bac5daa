using System;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// Removes noise from a grid of readings by looking at the area around each cell:
    /// a reading below T1 is noise and becomes 0; a reading of T2 or more is always kept; a
    /// reading from T1 up to T2 is kept only when at least MinAboveThresholdCount other cells of
    /// its area (columns x rows cells centred on it) also read T1 or more, so a lone weak reading
    /// is dropped while the edge of a real footprint stays.
    /// Parameters are { T1, T2, MinAboveThresholdCount }.
    /// </summary>
    public class AreaNoiseFilter2D : IFilter2D
    {
        private readonly int _areaColumns;
        private readonly int _areaRows;
        private readonly bool _countCentreCell;
        private double _t1;
        private double _t2;
        private int _minAboveThresholdCount;

        /// <param name="areaColumns">Width of the area in cells; at least 1.</param>
        /// <param name="areaRows">Height of the area in cells; at least 1.</param>
        /// <param name="t1">Noise threshold.</param>
        /// <param name="t2">Threshold from which a reading is kept whatever its area holds.</param>
        /// <param name="minAboveThresholdCount">Cells of the area at or above T1 needed to keep a
        /// reading between T1 and T2.</param>
        /// <param name="countCentreCell">True to count the cell itself among those cells.</param>
        public AreaNoiseFilter2D(int areaColumns, int areaRows, double t1, double t2, int minAboveThresholdCount, bool countCentreCell)
        {
            _areaColumns = Math.Max(1, areaColumns);
            _areaRows = Math.Max(1, areaRows);
            _countCentreCell = countCentreCell;
            if (!TrySet(new double[] { t1, t2, minAboveThresholdCount }))
            {
                throw new ArgumentException("T1 and T2 must be numbers with T1 <= T2, and the count must not be negative.");
            }
        }

        public double T1
        {
            get { return _t1; }
        }

        public double T2
        {
            get { return _t2; }
        }

        public int MinAboveThresholdCount
        {
            get { return _minAboveThresholdCount; }
        }

        public double[] Parameters
        {
            get { return new double[] { _t1, _t2, _minAboveThresholdCount }; }
            set { TrySet(value); }
        }

        public int[,] FilterNoise(int[,] data)
        {
            if (data == null) throw new ArgumentNullException("data");

            int rows = data.GetLength(0);
            int columns = data.GetLength(1);
            var result = new int[rows, columns];
            // The area reaches half its size to each side; an even size reaches one cell further
            // down and left than up and right.
            int rowsBefore = _areaRows / 2;
            int rowsAfter = _areaRows - 1 - rowsBefore;
            int columnsBefore = _areaColumns / 2;
            int columnsAfter = _areaColumns - 1 - columnsBefore;

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    int value = data[row, column];
                    if (value < _t1)
                    {
                        continue;
                    }

                    if (value >= _t2)
                    {
                        result[row, column] = value;
                        continue;
                    }

                    int count = 0;
                    for (int r = Math.Max(0, row - rowsBefore); r <= Math.Min(rows - 1, row + rowsAfter); r++)
                    {
                        for (int c = Math.Max(0, column - columnsBefore); c <= Math.Min(columns - 1, column + columnsAfter); c++)
                        {
                            if (r == row && c == column && !_countCentreCell)
                            {
                                continue;
                            }

                            if (data[r, c] >= _t1)
                            {
                                count++;
                            }
                        }
                    }

                    if (count >= _minAboveThresholdCount)
                    {
                        result[row, column] = value;
                    }
                }
            }

            return result;
        }

        private bool TrySet(double[] parameters)
        {
            if (parameters == null || parameters.Length < 3) return false;
            double t1 = parameters[0];
            double t2 = parameters[1];
            double count = parameters[2];
            if (double.IsNaN(t1) || double.IsNaN(t2) || t1 > t2 || double.IsNaN(count) || count < 0) return false;

            _t1 = t1;
            _t2 = t2;
            _minAboveThresholdCount = (int)count;
            return true;
        }
    }
}
