using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Finds the feet on a pressure pad frame: nearby cells form islands, islands whose centres are
/// close form one foot, and the two largest feet are the back (lower columns) and front foot.
/// </summary>
public static class AccumulatedFootPrintMaker
{
    /// <summary>
    /// Stance of one frame through the default pressure data processor; null when processing fails.
    /// </summary>
    public static StanceSamplePressure Create(PressureSample frame, PressurePadVersion pressurePadVersion,
        IPressurePadLayout pressurePadLayout, SIRectangle[,] pressureCellBounds, bool isLeftHanded)
    {
        return PressureDataProcessorFactory.Create()
            .Process(frame, pressurePadVersion, pressurePadLayout, pressureCellBounds, isLeftHanded);
    }

    /// <summary>
    /// Back and front foot islands of the frame's pressed cells (given row by row); null when no
    /// cell is pressed.
    /// </summary>
    public static FootprintIslands DbgGetFootIslands(PressurePadVersion pressurePadVersion, IPressurePadLayout pressurePadLayout, List<CellSample> frame)
    {
        if (frame == null || frame.Count == 0)
            return null;

        var islands = new List<PressureIsland>();
        int islandId = 0;
        foreach (var cell in frame)
        {
            var island = islands.FirstOrDefault(i => SampleIsNearIsland(cell, i));
            if (island == null)
            {
                island = new PressureIsland { Id = ++islandId };
                islands.Add(island);
            }
            island.Samples.Add(cell);
        }

        islands = MergeIslandsToClusters(islands, pressurePadLayout.CellSpacing)
            .Select(cluster => cluster.ResultingIsland)
            .ToList();

        if (islands.Count == 1)
            return FindFootIslandsFromSingleIsland(islands[0], pressurePadLayout.Columns);
        if (islands.Count >= 2)
            return FindFootIslandsFromMultipleIslands(islands);
        return null;
    }

    /// <summary>
    /// Pressure level of the six foot zones (left/right x back/middle/front) from where the centre
    /// of pressure lies against the foot axis: the axis runs from 10% to 50% of the way from heel
    /// to toe; sideways offsets count in 10 cm steps, positions along it in units of that span.
    /// </summary>
    public static FootPressure FindFootPressure(Length2d toe, Length2d heel, Length2d cop)
    {
        const double dxMeters = 0.10;

        var footL = ToVector(heel + 0.1 * (toe - heel));
        var footW = ToVector(heel + 0.5 * (toe - heel));
        var copV = ToVector(cop);
        var footV = footW - footL;

        var stepsF = VectorHelper.GetDistanceOfPointToLine(copV, footL, footW) / dxMeters;
        var footLength = footV.Length();
        var stepsL2W = footLength == 0 ? 0 : VectorHelper.Project(copV - footL, footV) / footLength;

        var distances = new double[3, 2];
        var copT = new Vector2(stepsF, stepsL2W);
        for (int j = 0; j < 3; ++j)
        {
            for (int i = 0; i < 2; ++i)
            {
                distances[j, i] = Vector2.Distance(new Vector2(i / 2.0, j / 1.0), copT);
            }
        }

        return new FootPressure
        {
            LeftBack = DistanceToFootPressureLevel(distances[0, 0]),
            LeftMiddle = DistanceToFootPressureLevel(distances[1, 0]),
            LeftFront = DistanceToFootPressureLevel(distances[2, 0]),
            RightBack = DistanceToFootPressureLevel(distances[0, 1]),
            RightMiddle = DistanceToFootPressureLevel(distances[1, 1]),
            RightFront = DistanceToFootPressureLevel(distances[2, 1])
        };
    }

    private static FootPressureLevel DistanceToFootPressureLevel(double distance)
    {
        if (distance <= 0.7)
            return FootPressureLevel.High;
        if (distance <= 1.0)
            return FootPressureLevel.Medium;
        if (distance <= 1.5)
            return FootPressureLevel.Light;
        return FootPressureLevel.None;
    }

    private static Vector2 ToVector(Length2d p) => new Vector2(p.X.Meters, p.Y.Meters);

    /// <summary>
    /// A cell within 4 rows and 4 columns of any cell of the island belongs to it.
    /// </summary>
    private static bool SampleIsNearIsland(CellSample cell, PressureIsland island)
    {
        return island.Samples.Any(islandCell =>
            Math.Abs(islandCell.Column - cell.Column) <= 4 && Math.Abs(islandCell.Row - cell.Row) <= 4);
    }

    /// <summary>
    /// The larger island is the front foot when it reaches to or past the other's first column.
    /// </summary>
    private static FootprintIslands FindFootIslandsFromMultipleIslands(List<PressureIsland> islands)
    {
        var sorted = islands.OrderByDescending(island => island.Count).ToList();
        var island1 = sorted[0];
        var island2 = sorted[1];

        if (island1.MaxColumn() >= island2.MinColumn())
            return new FootprintIslands(backFootIsland: island2, frontFootIsland: island1);

        return new FootprintIslands(backFootIsland: island1, frontFootIsland: island2);
    }

    /// <summary>
    /// A single island centred on or right of the pad's middle column is the front foot.
    /// </summary>
    private static FootprintIslands FindFootIslandsFromSingleIsland(PressureIsland island, int pressurePadColumns)
    {
        int minColumn = island.MinColumn();
        int islandCenter = minColumn + (island.MaxColumn() - minColumn) / 2;
        if (islandCenter >= pressurePadColumns / 2)
            return new FootprintIslands(backFootIsland: null, frontFootIsland: island);

        return new FootprintIslands(backFootIsland: island, frontFootIsland: null);
    }

    /// <summary>
    /// Islands whose centre cells lie within 10 cm sideways and 40 cm lengthwise of each other,
    /// directly or through other islands, form one cluster (toe and heel blobs of one foot).
    /// </summary>
    private static List<PressureIslandCluster> MergeIslandsToClusters(List<PressureIsland> islands, Length2d cellSpacing)
    {
        int colDist = Convert.ToInt32(0.10 / cellSpacing.X.Meters);
        int rowDist = Convert.ToInt32(0.40 / cellSpacing.Y.Meters);

        var centers = islands.ToDictionary(island => island, GetCenterRowCol);
        var neighbors = islands.ToDictionary(island => island, _ => new List<PressureIsland>());
        foreach (var island in islands)
        {
            foreach (var other in islands)
            {
                if (ReferenceEquals(island, other))
                    continue;
                if (Math.Abs(centers[island].Row - centers[other].Row) <= rowDist
                    && Math.Abs(centers[island].Column - centers[other].Column) <= colDist)
                    neighbors[island].Add(other);
            }
        }

        var merged = new HashSet<PressureIsland>();
        var clusters = new List<PressureIslandCluster>();
        int clusterId = 0;
        foreach (var island in islands)
        {
            if (!merged.Add(island))
                continue;
            var cluster = new PressureIslandCluster(++clusterId);
            clusters.Add(cluster);
            var pending = new Stack<PressureIsland>();
            pending.Push(island);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                cluster.Add(current);
                foreach (var neighbor in neighbors[current])
                {
                    if (merged.Add(neighbor))
                        pending.Push(neighbor);
                }
            }
        }

        return clusters;
    }

    /// <summary>
    /// Mean row and column of the island's cells, rounded.
    /// </summary>
    private static CellPosition GetCenterRowCol(PressureIsland island)
    {
        double row = 0, column = 0;
        foreach (var cell in island.Samples)
        {
            row += cell.Row;
            column += cell.Column;
        }
        return new CellPosition(Convert.ToInt32(row / island.Count), Convert.ToInt32(column / island.Count));
    }
}
