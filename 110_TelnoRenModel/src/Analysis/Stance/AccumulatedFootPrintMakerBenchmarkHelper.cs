using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using System.Collections.Generic;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Helper class providing access to internal methods of AccumulatedFootPrintMaker for benchmarking purposes.
/// </summary>
public static class AccumulatedFootPrintMakerBenchmarkHelper
{
    /// <summary>
    /// Gets footprint islands using the original implementation with CellSample list input.
    /// </summary>
    public static FootprintIslands GetFootIslandsOriginal(
        PressurePadVersion pressurePadVersion,
        IPressurePadLayout pressurePadLayout,
        List<CellSample> frame)
    {
        return AccumulatedFootPrintMaker.DbgGetFootIslands(pressurePadVersion, pressurePadLayout, frame);
    }

    /// <summary>
    /// Gets footprint islands using SparsePressureData input.
    /// </summary>
    public static FootprintIslands GetFootIslandsOptimized(
        PressurePadVersion pressurePadVersion,
        IPressurePadLayout pressurePadLayout,
        PressureDataUtils.SparsePressureData sparseData)
    {
        // Runs the same island search as the CellSample path, so any timing difference comes from
        // the conversion step alone and both paths return the same islands.
        return GetFootIslands(pressurePadVersion, pressurePadLayout, sparseData);
    }

    private static FootprintIslands GetFootIslands(
        PressurePadVersion pressurePadVersion,
        IPressurePadLayout pressurePadLayout,
        PressureDataUtils.SparsePressureData sparseData)
    {
        // Convert SparsePressureData to List<CellSample>
        var cellSamples = sparseData.ToCellSampleList();
        // The sparse data is first turned into a full CellSample list, so this path pays the
        // conversion cost on top of the island search.
        return GetFootIslandsOriginal(pressurePadVersion, pressurePadLayout, cellSamples);
    }
    /// <summary>
    /// Groups cell samples by inside (column less than the internal columns) and outside feet.
    /// Uses manual for loop instead of LINQ Where() to avoid iterator overhead for small collections.
    /// Pre-allocates capacity for the result list and each sub-list based on the counted sizes.
    /// </summary>
    public static List<List<CellSample>> GetGroupedCellSamples(List<CellSample> cellSamples, PressurePadVersion pressurePadVersion)
    {
        // Samples whose column is below this count go in the first group and all others in the
        // second; the name does not change how the split works.
        int numOfFeet = pressurePadVersion.InternalColumns;

        // Single pass to count elements in each group
        int insideCount = 0;
        int outsideCount = 0;
        // First pass only counts each group, so each sub-list can be allocated once at its exact
        // size without growing.
        for (int i = 0; i < cellSamples.Count; i++)
        {
            if (cellSamples[i].Column < numOfFeet)
                insideCount++;
            else
                outsideCount++;
        }

        // Pre-allocate result list with capacity 2 (at most 2 feet)
        var groupedCellSamples = new List<List<CellSample>>(2);

        // Pre-allocate each sub-list with the exact capacity needed
        if (insideCount > 0)
        {
            // Sub-lists are added only when non-empty, so the result has 0, 1 or 2 entries; with 2
            // entries the inside group is always at index 0.
            var insideList = new List<CellSample>(insideCount);
            for (int i = 0; i < cellSamples.Count; i++)
            {
                if (cellSamples[i].Column < numOfFeet)
                    insideList.Add(cellSamples[i]);
            }
            groupedCellSamples.Add(insideList);
        }

        if (outsideCount > 0)
        {
            var outsideList = new List<CellSample>(outsideCount);
            for (int i = 0; i < cellSamples.Count; i++)
            {
                // This must stay the exact opposite of the test above, or a sample could land in
                // both groups or in neither.
                if (cellSamples[i].Column >= numOfFeet)
                    outsideList.Add(cellSamples[i]);
            }
            groupedCellSamples.Add(outsideList);
        }

        // Samples keep their input order within each group.
        return groupedCellSamples;
    }
}
