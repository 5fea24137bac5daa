/*
 * Paints synthetic foot-pressure footprints into an integer grid of pad cells, adding to what the
 * grid already holds. Generate converts a centre of pressure given in metres into fractional row
 * and column coordinates. It uses PhysicalXToCol for the column so that split pads with a gap
 * between them are handled. It then calls GenerateOneFoot once or twice, depending on the side.
 * GenerateOneFoot shapes a heel half-ellipse and a ball half-ellipse with toe bumps, scales a
 * regional profile by intensity and caps each cell it touches at 255.
 */
using System;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Hardware.PressurePad.Simulation
{
    public static class FootPressureGenerator
    {
        public enum FootSide { Left, Right, Both }

        // Heel width semi-axis as a fraction of the width semi-axis: 10/14 = 0.7143
        private const double HeelWidthFraction = 10.0 / 14.0;

        public static void Generate(
            int[,] grid,
            IPressurePadLayout layout,
            FootSide side,
            double copXMeters,
            double copYMeters,
            double stanceWidthMeters,
            double footLengthMeters,
            double footWidthMeters,
            double orientationDegrees,
            int intensity)
        {
            // A non-positive foot size draws nothing and leaves the grid untouched.
            if (footLengthMeters <= 0 || footWidthMeters <= 0)
                return;

            var cellSpacingX = layout.CellSpacing.X.Meters;
            var cellSpacingY = layout.CellSpacing.Y.Meters;
            // Length runs along rows and width along columns, so each is divided by the spacing in
            // its own direction.
            var footLengthCells = footLengthMeters / cellSpacingY;
            var footWidthCells = footWidthMeters / cellSpacingX;

            var sensitiveAreaTopY = layout.SensitiveAreaRect.Top.Meters;

            switch (side)
            {
                case FootSide.Left:
                {
                    var centerCol = PhysicalXToCol(layout, copXMeters);
                    // Rows count downward from the sensitive area's top: with the top at 0.5 m,
                    // the centre at 0.3 m and 0.01 m spacing, the centre lies on row 20.
                    var centerRow = (sensitiveAreaTopY - copYMeters) / cellSpacingY;
                    GenerateOneFoot(grid, centerRow, centerCol,
                        footLengthCells, footWidthCells, orientationDegrees, intensity, true);
                    break;
                }
                case FootSide.Right:
                {
                    var centerCol = PhysicalXToCol(layout, copXMeters);
                    var centerRow = (sensitiveAreaTopY - copYMeters) / cellSpacingY;
                    GenerateOneFoot(grid, centerRow, centerCol,
                        footLengthCells, footWidthCells, orientationDegrees, intensity, false);
                    break;
                }
                case FootSide.Both:
                {
                    // The left foot goes half the stance width toward larger X and the right foot
                    // half toward smaller X. The right foot also gets the negated angle and no
                    // width mirroring, so the two prints mirror each other.
                    var leftCopX = copXMeters + stanceWidthMeters / 2.0;
                    var rightCopX = copXMeters - stanceWidthMeters / 2.0;

                    var leftCol = PhysicalXToCol(layout, leftCopX);
                    var leftRow = (sensitiveAreaTopY - copYMeters) / cellSpacingY;
                    GenerateOneFoot(grid, leftRow, leftCol,
                        footLengthCells, footWidthCells, orientationDegrees, intensity, true);

                    var rightCol = PhysicalXToCol(layout, rightCopX);
                    var rightRow = (sensitiveAreaTopY - copYMeters) / cellSpacingY;
                    GenerateOneFoot(grid, rightRow, rightCol,
                        footLengthCells, footWidthCells, -orientationDegrees, intensity, false);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a fractional column, which grows as X decreases: a left edge at 0.4 m, X at 0.25
        /// m and 0.01 m spacing give column 15.
        /// </summary>
        private static double PhysicalXToCol(IPressurePadLayout layout, double copXMeters)
        {
            var cellSpacingX = layout.CellSpacing.X.Meters;

            if (layout is IDualPressurePadLayout dualLayout)
            {
                var leftSensitiveLeftX = dualLayout.LeftPadSensitiveAreaRect.Left.Meters;
                var leftSensitiveRightX = dualLayout.LeftPadSensitiveAreaRect.Right.Meters;
                var rightSensitiveLeftX = dualLayout.RightPadSensitiveAreaRect.Left.Meters;
                var internalCols = layout.InternalPadColumns;

                // On the left pad's side of its inner edge, the column is counted from the left
                // pad's edge. On the right pad's side, it is counted from the right pad's edge and
                // offset by InternalPadColumns.
                if (copXMeters >= leftSensitiveRightX)
                {
                    return (leftSensitiveLeftX - copXMeters) / cellSpacingX;
                }

                if (copXMeters <= rightSensitiveLeftX)
                {
                    return internalCols + (rightSensitiveLeftX - copXMeters) / cellSpacingX;
                }

                // Inside the gap, the two mappings are blended linearly. t is 0 at the left pad's
                // inner edge and 1 at the right pad's inner edge, so a point midway takes the
                // average and the column stays continuous.
                var gapWidth = leftSensitiveRightX - rightSensitiveLeftX;
                var t = (leftSensitiveRightX - copXMeters) / gapWidth;
                var leftCol = (leftSensitiveLeftX - copXMeters) / cellSpacingX;
                var rightCol = internalCols + (rightSensitiveLeftX - copXMeters) / cellSpacingX;
                return leftCol * (1.0 - t) + rightCol * t;
            }

            return (layout.SensitiveAreaRect.Left.Meters - copXMeters) / cellSpacingX;
        }

        private static void GenerateOneFoot(
            int[,] grid,
            double centerRow,
            double centerCol,
            double footLengthCells,
            double footWidthCells,
            double orientationDegrees,
            int intensity,
            bool mirrorWidth = false)
        {
            var rows = grid.GetLength(0);
            var cols = grid.GetLength(1);

            var angleRad = orientationDegrees * Math.PI / 180.0;
            var cosA = Math.Cos(angleRad);
            var sinA = Math.Sin(angleRad);

            var halfLength = footLengthCells / 2.0;
            var halfWidth = footWidthCells / 2.0;

            for (var r = 0; r < rows; r++)
            {
                for (var c = 0; c < cols; c++)
                {
                    // Compute cell center in cell coordinates
                    var cellColCoord = c + 0.5;
                    var cellRowCoord = r + 0.5;

                    // Vector from foot center to cell
                    var dx = cellColCoord - centerCol;
                    var dy = cellRowCoord - centerRow;

                    // Rotate into local ellipse coordinates
                    var localX = dx * cosA - dy * sinA;
                    var localY = dx * sinA + dy * cosA;

                    // Mirroring flips the side the big toe falls on, giving left and right feet
                    // opposite shapes.
                    if (mirrorWidth)
                        localX = -localX;

                    // Normalize to unit ellipse
                    var normLength = localY / halfLength;
                    var normWidth = localX / halfWidth;

                    double t; // 0 = fully on foot, 1 = off foot
                    double profile;
                    int pressure;

                    // t is a squared ellipse distance. The heel half (negative normLength) has its
                    // width axis shortened by HeelWidthFraction. The ball half is an ellipse
                    // shifted forward by 0.2 of the half-length.
                    if (normLength < 0)
                    {
                        // Heel half: ellipse with heel width semi-axis
                        t = normLength * normLength + Math.Pow(normWidth / HeelWidthFraction, 2);
                    }
                    else
                    {
                        // Ball half: base ellipse
                        t = Math.Pow(normLength - 0.2, 2) + normWidth * normWidth;

                        // Toe flare: subtract from t (expands foot) in right-front region
                        if (normLength > 0.7 && Math.Abs(normWidth) < 0.9)
                        {
                            var flare = 0.0;

                            // Big-toe bump at right (negative normWidth)
                            if (normWidth < -0.3)
                                flare = Math.Max(flare, 0.3 - Math.Pow(normLength - 0.9, 2) - Math.Pow(normWidth + 0.6, 2) * 3);

                            // Second-toe bump
                            if (normWidth >= -0.3 && normWidth < 0.5)
                                flare = Math.Max(flare, 0.2 - Math.Pow(normLength - 0.8, 2) - Math.Pow(normWidth + 0.1, 2) * 2);

                            // In this front strip, t is kept at or below 0.8, so these cells
                            // always pass the t check. It is the front profile, which turns
                            // negative further forward, that stops the pressure.
                            t = Math.Min(t, 0.8 - flare);
                        }
                    }

                    if (t >= 1.0)
                        continue;

                    // Pressure profile: highest near center, falls off toward edges
                    if (normLength < -0.5)
                    {
                        // Heel: lower peak, smooth falloff
                        profile = 0.9 - Math.Abs(normWidth) * 0.5;
                    }
                    else if (normLength > 0.4)
                    {
                        // Front/toe box: lower pressure, has concavity near toes
                        profile = 0.7 - Math.Abs(normWidth) * 0.5 - Math.Pow(normLength - 0.7, 2);
                    }
                    else
                    {
                        // Midfoot + ball: higher pressure than heel/toes, with arch concavity
                        var archConcavity = Math.Max(0, -0.5 * (normLength * normLength + 0.5 * Math.Pow(normWidth + 0.2, 2) - 0.3));
                        profile = 1.0 - Math.Pow(normLength - 0.2, 2) - normWidth * normWidth - archConcavity;
                    }

                    // At the foot centre with intensity 100: t = 0.04, arch concavity is 0.14 and
                    // profile is 0.82, so pressure = (int)(0.96 × 0.82 × 100) = 78.
                    pressure = (int)((1 - t) * profile * intensity);

                    // Cells with a non-positive profile add nothing. Positive values accumulate,
                    // so overlapping feet add up to the 255 cap.
                    if (pressure > 0)
                    {
                        grid[r, c] = Math.Min(255, grid[r, c] + pressure);
                    }
                }
            }
        }
    }
}
