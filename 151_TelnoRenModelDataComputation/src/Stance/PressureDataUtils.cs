/*
 * Turns collections of pressure cell samples into positions on the pad. The center of pressure is
 * the pressure-weighted mean of cell indices, and the mean position is the unweighted mean of
 * indices. Both pass a fractional row and column to GetInterpolatedPos, which maps them to meters
 * by interpolating between cell centres in cellBounds. The other helpers return a rounded centre
 * cell, a fractional centre, or an index bounding rectangle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common.Units;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Model.DataComputation.Stance
{

    /// <summary>
    /// Some utility functions.
    /// </summary>
    public static class PressureDataUtils
    {
        public static SIDistance2D GetCenterOfPressure(ICollection<CellSample> gridPoints, SIRectangle[,] cellBounds)
        {
            if (gridPoints == null || gridPoints.Count == 0)
            {
                return SIDistance2D.Zero;
            }

            // -- try and find center of pressure by interpolation.
            // x = sum(ppcol * col) / sum(ppcol)
            Point runningMean = new Point();
            double pressureSum = 0;

            // Each cell adds its value times its (column, row) index, so X sums columns and Y sums
            // rows. Example: value 1 at column 0 and value 3 at column 2, both on row 0, give
            // runningMean (6, 0) and pressureSum 4, so the mean column is 1.5 and the row is 0.
            foreach (var point in gridPoints)
            {
                runningMean += point.Value * new Vector(point.Column, point.Row);
                pressureSum += point.Value;
            }

            // Zero total pressure also returns Zero, the same result as empty input.
            if (pressureSum == 0)
            {
                return SIDistance2D.Zero;
            }

            var preciseMean = new Point(runningMean.X / pressureSum, runningMean.Y / pressureSum);
            // The Point holds the column in X, so Y is passed first as the row.
            return GetInterpolatedPos(preciseMean.Y, preciseMean.X, cellBounds);
        }

        static SIDistance2D GetInterpolatedPos(double floatingPointRow, double floatingPointColumn, SIRectangle[ , ] cellBounds)
        {
            var floor = (int)floatingPointRow;
            var floorCol = (int)floatingPointColumn;

            // Capping at length minus 2 keeps floor + 1 inside the array, which needs at least two
            // rows and two columns. Example: with 10 rows and row 9.0, floor becomes 8 and the
            // fraction becomes 1.0, which lands exactly on row 9's centre.
            floor = Math.Min(floor, cellBounds.GetLength(0) - 2);
            floorCol = Math.Min(floorCol, cellBounds.GetLength(1) - 2);

            var lerpFractionY = floatingPointRow - floor;
            var lerpFractionX = floatingPointColumn - floorCol;

            // Only the two diagonal cells are read, so the step between their centres serves as
            // both the column step for X and the row step for Y.
            var boundsFloorFloor = cellBounds[floor, floorCol].Centre.Meters;
            var boundsCeilCeil = cellBounds[floor + 1, floorCol + 1].Centre.Meters;

            var xPos = boundsFloorFloor.X + (lerpFractionX * (boundsCeilCeil.X - boundsFloorFloor.X));
            var yPos = boundsFloorFloor.Y + (lerpFractionY * (boundsCeilCeil.Y - boundsFloorFloor.Y));

            return SIDistance2D.FromMeters(xPos, yPos);
        }

        /// <summary>
        /// returns the floor of gridpoint avg, in terms of rows-columns.
        /// </summary>
        public static CellPosition GetCenterRowCol(ICollection<CellSample> gridPoints)
        {
            if (gridPoints == null || gridPoints.Count == 0)
            {
                return new CellPosition();
            }

            // Plain integer sums; empty input has already returned cell (0, 0).
            int row = 0;
            int col = 0;

            foreach (var point in gridPoints)
            {
                row += point.Row;
                col += point.Column;
            }

            // Convert.ToInt32 rounds a double to the nearest integer, with ties to even, so a mean
            // of 2.5 gives 2 and a mean of 3.5 gives 4.
            var gridRow = Convert.ToInt32(row / Convert.ToDouble(gridPoints.Count));
            var gridCol = Convert.ToInt32(col / Convert.ToDouble(gridPoints.Count));
            
            return new CellPosition(gridRow, gridCol);
        }

        /// <summary>
        /// Returns a non-integer value for row and col.  NOTE: if this is used to return row, col (this should NOT be called x,y)
        /// in reverse order, as this is just converting a col-row to x-y.  
        /// </summary>
        public static Point GetCenterFloatingPointRowCol(ICollection<CellSample> samples)
        {
            if (samples == null || samples.Count == 0)
            {
                return new Point();
            }

            var row = 0;
            var col = 0;

            foreach (var point in samples)
            {
                row += point.Row;
                col += point.Column;
            }

            var gridRow = row / Convert.ToDouble(samples.Count);
            var gridCol = col / Convert.ToDouble(samples.Count);

            // The column goes into X and the row into Y.
            return new Point(gridCol, gridRow);
        }

        public static SIDistance2D GetMeanPosition(ICollection<CellSample> samples, SIRectangle[,] cellBounds)
        {
            // Every cell counts equally here, whatever its pressure, unlike GetCenterOfPressure.
            var pressureCenter = GetCenterFloatingPointRowCol(samples);
            return GetInterpolatedPos(pressureCenter.Y, pressureCenter.X, cellBounds);
        }

        public static System.Drawing.Rectangle GetRowColBounds(ICollection<CellSample> samples)
        {
            int minRow = Int32.MaxValue;
            int maxRow = Int32.MinValue;
            int minCol = Int32.MaxValue;
            int maxCol = Int32.MinValue;

            foreach (var sample in samples)
            {
                minRow = Math.Min(minRow, sample.Row);
                minCol = Math.Min(minCol, sample.Column);
                maxRow = Math.Max(maxRow, sample.Row);
                maxCol = Math.Max(maxCol, sample.Column);
            }

            // Width and height are max minus min, so a single cell gives size 0. Example: columns
            // 3 to 5 give X 3 and width 2.
            int columns = maxCol - minCol;
            int rows = maxRow - minRow;

            return new System.Drawing.Rectangle(minCol, minRow, columns, rows);
        }
    }
}
