/*
 * Turns one pressure frame into a stance sample. The frame's grid is expanded into cell samples
 * with positive pressure, and AccumulatedFootPrintMaker.DbgGetFootIslands groups them into back
 * and front foot islands. Each foot then gets a footprint with its own statistics and toe–heel
 * outline analysis, and overall pressure statistics are added. Process drives the whole pipeline,
 * and the private helpers are static and keep no state between frames.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Processor using the original classic algorithm.
/// Uses island-based footprint detection.
/// </summary>
public sealed class ClassicDataProcessor : IPressureDataProcessor
{
    /// <summary>
    /// Processes a pressure frame using the classic footprint detection algorithm.
    /// </summary>
    /// <param name="frame">The pressure sample to process (sparse format).</param>
    /// <param name="pressurePadVersion">Pressure pad version configuration.</param>
    /// <param name="pressurePadLayout">Pressure pad layout for spatial calculations.</param>
    /// <param name="pressureCellBounds">Pre-computed pressure cell bounds indexed by [row, column].</param>
    /// <param name="isLeftHanded">Handedness for directional calculations.</param>
    /// <returns>Processed stance data with footprint information.</returns>
    /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception>
    public StanceSamplePressure Process(PressureSample frame, PressurePadVersion pressurePadVersion, IPressurePadLayout pressurePadLayout, MelraLin.MotionCatalyst.DomainModel.Types.SIRectangle[,] pressureCellBounds, bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(frame);
        ArgumentNullException.ThrowIfNull(pressurePadVersion);
        ArgumentNullException.ThrowIfNull(pressurePadLayout);
        ArgumentNullException.ThrowIfNull(pressureCellBounds);
        // Null arguments throw before this point. Anything thrown after it, such as an index error
        // from cell bounds smaller than the frame, is logged and turns into a null result instead
        // of propagating.
        try
        {
            // Convert sparse to dense cell samples
            var cellSamples = ConvertFrameToCellSamples(frame, pressureCellBounds);
            // Find foot islands
            var footprintIslands = FindFootIslands(pressurePadVersion, pressurePadLayout, cellSamples);
            // Create footprints
            var footprints = CreateFootprints(pressurePadLayout, footprintIslands);
            // Calculate stats
            PressureStats stats;
            // When either foot has data, overall statistics use only the samples inside the two
            // islands, so pressure outside both feet is left out. Otherwise they fall back to
            // every positive cell in the frame.
            if (footprintIslands != null && (footprints.Back.HasData || footprints.Front.HasData))
            {
                // The list is pre-sized to the combined sample count, and back-foot samples are
                // added ahead of front-foot samples.
                var samples = new List<CellSample>(footprints.Back.PressureData.Samples.Count + footprints.Front.PressureData.Samples.Count);
                samples.AddRange(footprints.Back.PressureData.Samples);
                samples.AddRange(footprints.Front.PressureData.Samples);
                stats = PressureDataUtils.GetPressureStats(samples);
            }
            else
            {
                stats = PressureDataUtils.GetPressureStats(cellSamples);
            }
            return new StanceSamplePressure(frame.Time, footprints.Back, footprints.Front, stats, isLeftHanded);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Unexpected error processing pressure data with classic processor");
            return null;
        }
    }

    /// <summary>
    /// Scans every row and column of frame.Data in row-major order and keeps a cell only when its
    /// pressure is above zero, so zero and negative readings never reach island detection. Each
    /// kept cell is positioned at the center of its entry in cellBounds, so that array must cover
    /// at least frame.Rows by frame.Columns.
    /// </summary>
    private static List<CellSample> ConvertFrameToCellSamples(PressureSample frame, MelraLin.MotionCatalyst.DomainModel.Types.SIRectangle[,] cellBounds)
    {
        var cellSamples = new List<CellSample>();
        for (int row = 0; row < frame.Rows; row++)
        {
            for (int column = 0; column < frame.Columns; column++)
            {
                int pressureValue = frame.Data[row, column];
                if (pressureValue > 0)
                {
                    cellSamples.Add(new CellSample(row, column, pressureValue, cellBounds[row, column].Center));
                }
            }
        }
        return cellSamples;
    }

    private static FootprintIslands? FindFootIslands(PressurePadVersion pressurePadVersion, IPressurePadLayout pressurePadLayout, List<CellSample> cellSamples)
    {
        return AccumulatedFootPrintMaker.DbgGetFootIslands(pressurePadVersion, pressurePadLayout, cellSamples);
    }

    /// <summary>
    /// Both feet always end up populated. A missing island, or a null islands result, leaves an
    /// empty PressureIsland and null statistics and outline, so callers can read Back and Front
    /// without null checks on the footprint itself.
    /// </summary>
    private static FootPrints CreateFootprints(IPressurePadLayout pressurePadLayout, FootprintIslands? footprintIslands)
    {
        var footPrints = new FootPrints(new FootPrint(), new FootPrint());
        if (footprintIslands == null) return footPrints;
        var backFootIsland= footprintIslands.BackFootIsland;
        var frontFootIsland= footprintIslands.FrontFootIsland;
        // Process back foot
        if (backFootIsland != null)
        {
            footPrints.Back.PressureData = backFootIsland;
            var backStats = PressureDataUtils.GetPressureStats(backFootIsland.Samples);
            // The back foot is analysed with the left-foot angle convention (true), and the front
            // foot below with the right-foot convention (false).
            footPrints.Back.OutlineAnalysis = GetFootprintOutlineAnalysis(pressurePadLayout, backFootIsland, backStats.CenterOfPressure, true);
            footPrints.Back.PressureStats = backStats;
        }
        else
        {
            footPrints.Back.PressureData = new PressureIsland();
            footPrints.Back.PressureStats = null;
            footPrints.Back.OutlineAnalysis = null;
        }
        // Process front foot
        if (frontFootIsland != null)
        {
            footPrints.Front.PressureData = frontFootIsland;
            var frontStats = PressureDataUtils.GetPressureStats(frontFootIsland.Samples);
            footPrints.Front.OutlineAnalysis = GetFootprintOutlineAnalysis(pressurePadLayout, frontFootIsland, frontStats.CenterOfPressure, false);
            footPrints.Front.PressureStats = frontStats;
        }
        else
        {
            footPrints.Front.PressureData = new PressureIsland();
            footPrints.Front.PressureStats = null;
            footPrints.Front.OutlineAnalysis = null;
        }
        return footPrints;
    }

    /// <summary>
    /// Returns null for a null or empty island. Otherwise it finds the island's row span and
    /// averages cell positions within a fixed band at each end to get the toe and heel centers.
    /// </summary>
    private static FootprintOutlineAnalysis? GetFootprintOutlineAnalysis(IPressurePadLayout pressurePadLayout, PressureIsland footIsland, Length2d footCop, bool isLeftFootAngle)
    {
        if (footIsland?.Samples == null || footIsland.Samples.Count == 0)
            return null;
        var cells = footIsland.Samples;
        int minRow = int.MaxValue;
        int maxRow = int.MinValue;
        for (int index = 0; index < cells.Count; index++)
        {
            var cellRow = cells[index].Row;
            if (cellRow < minRow) minRow = cellRow;
            if (cellRow > maxRow) maxRow = cellRow;
        }
        // The band is 5 cm expressed in rows, rounded by Convert.ToInt32 to the nearest integer
        // with ties going to even. A spacing of 0.01 m gives 5 rows, and 0.02 m gives 2.5, which
        // rounds to 2. With 5 rows, minRow 10 and maxRow 40, the toe band is rows 10–15 and the
        // heel band is rows 35–40.
        int yCenterRange = Convert.ToInt32(0.05 / pressurePadLayout.CellSpacing.Y.Meters);
        int topYSearchLimit = minRow + yCenterRange;
        int bottomYSearchLimit = maxRow - yCenterRange;
        var topCells = new List<CellSample>();
        var bottomCells = new List<CellSample>();
        for (int index = 0; index < cells.Count; index++)
        {
            var cell = cells[index];
            int row = cell.Row;
            // A foot spanning fewer rows than the band makes the two sets overlap, up to both
            // holding every cell. Neither set can be empty, because the cells on minRow and maxRow
            // always qualify.
            if (row >= minRow && row <= topYSearchLimit)
                topCells.Add(cell);
            if (row >= bottomYSearchLimit && row <= maxRow)
                bottomCells.Add(cell);
        }
        // The lowest row indices are treated as the toe and the highest as the heel.
        var toeCenter = PressureDataUtils.GetMeanPosition(topCells);
        var heelCenter = PressureDataUtils.GetMeanPosition(bottomCells);
        var center = (heelCenter + toeCenter) / 2d; // average of the two
        var footPressure = AccumulatedFootPrintMaker.FindFootPressure(toeCenter, heelCenter, footCop);
        // find the angle of rotation of the foot based on the orientation of the pressure pad
        UnitsNet.Angle footAngle;
        // Atan2 of the heel-to-toe vector, minus 90°, makes a foot pointing straight along +Y read
        // 0°. With dx equal to dy and both positive, atan2 gives 45°, so the right foot gets −45°
        // while the left foot, being negated, gets +45°, giving mirrored feet matching signs.
        if (isLeftFootAngle)
        {
            var dx = toeCenter.X - heelCenter.X;
            var dy = toeCenter.Y - heelCenter.Y;
            var angle = UnitsNet.Angle.FromRadians(Math.Atan2((dy).Meters, (dx).Meters));
            footAngle = -(angle - UnitsNet.Angle.FromDegrees(90));
        }
        else
        {
            // Right foot
            var dx = toeCenter.X - heelCenter.X;
            var dy = toeCenter.Y - heelCenter.Y;
            var angle = UnitsNet.Angle.FromRadians(Math.Atan2((dy).Meters, (dx).Meters));
            footAngle = angle - UnitsNet.Angle.FromDegrees(90);
        }
        return new FootprintOutlineAnalysis
        {
            ToeCenter = toeCenter,
            HeelCenter = heelCenter,
            Angle = footAngle,
            Center = center,
            FootPressure = footPressure
        };
    }
}
