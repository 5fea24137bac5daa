using MelraLin.MotionCatalyst.DomainModel.Types;


namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Represents a group of connected pressure islands
/// </summary>
public sealed class PressureIslandCluster
{
    /// <summary>
    /// Islands are kept exactly as added. Their samples are combined into ResultingIsland, not
    /// shared with it.
    /// </summary>
    private readonly List<PressureIsland> _islands;

    /// <summary>
    /// Starts as an empty island with Id -1. After the first non-empty Add it is that island
    /// itself, with its own Id. From the next Add on, it is a new island with Id -1, sorted by row
    /// then column.
    /// </summary>
    public PressureIsland ResultingIsland;
    public int Id;

    public PressureIslandCluster(int id)
    {
        _islands = new List<PressureIsland>();
        ResultingIsland = new PressureIsland{Id = -1};
        Id = id;
    }

    /// <summary>
    /// Gets all islands in this cluster
    /// </summary>
    public IEnumerable<PressureIsland> Islands => _islands;

    /// <summary>
    /// Gets the number of islands in this cluster
    /// </summary>
    public int Count => _islands.Count;

    /// <summary>
    /// Adds an island to this cluster and merges it into the resulting island
    /// </summary>
    public void Add(PressureIsland island)
    {
        // The merge runs before the island is stored, so a throw leaves both ResultingIsland and
        // the list unchanged.
        ResultingIsland = MergeIslands(ResultingIsland, island);
        _islands.Add(island);
    }

    private static int SortSamplesOnRowAndCol(CellSample left, CellSample right)
    {
        // Orders by row first, so (1,9) sorts before (2,0).
        if (left.Row != right.Row) return left.Row.CompareTo(right.Row);
        return left.Column.CompareTo(right.Column);
    }

    private static int SortIndicesByRowAndCol(int leftRow, int leftCol, int rightRow, int rightCol)
    {
        if (leftRow != rightRow) return leftRow.CompareTo(rightRow);
        return leftCol.CompareTo(rightCol);
    }

    /// <summary>
    /// Optimized algorithm to merge two islands and sort the results using row and column
    /// </summary>
    private static PressureIsland MergeIslands(PressureIsland a, PressureIsland b)
    {
        // Handle basic cases to avoid unnecessary work
        if (a.Count == 0) return b;
        // If one side is empty, the other island is returned itself, not a copy.
        if (b.Count == 0) return a;

        // Try to use compact data if available for better performance
        if (a.TryGetCompactData(out var aData) && b.TryGetCompactData(out var bData))
        {
            // Only taken when both inputs are compact. A single list-based input sends both
            // through the per-sample path.
            return MergeCompactIslands(aData, bData);
        }

        // Combine samples - precomputing the size avoids resizing
        int totalSize = a.Count + b.Count;
        // Duplicate cells are kept. List.Sort is not stable, so samples sharing a row and column
        // end up in no fixed order.
        List<CellSample> combinedSamples = new List<CellSample>(totalSize);
        
        // Add all samples from both islands
        for (int i = 0; i < a.Count; i++)
        {
            combinedSamples.Add(a.GetSample(i));
        }
        
        for (int i = 0; i < b.Count; i++)
        {
            combinedSamples.Add(b.GetSample(i));
        }
        
        // Sort by row and then by column for more efficient processing
        combinedSamples.Sort(SortSamplesOnRowAndCol);
        
        // Create a new island using compact representation for better performance
        // if there are many samples
        if (totalSize > 100)
        {
            // Extract values into compact arrays
            int[] values = new int[totalSize];
            // Above 100 samples the result is compact, otherwise list-based. For example, 60 + 50
            // = 110 gives a compact island.
            int[] rows = new int[totalSize];
            int[] cols = new int[totalSize];
            Length2d[] positions = new Length2d[totalSize];
            
            for (int i = 0; i < totalSize; i++)
            {
                var sample = combinedSamples[i];
                values[i] = sample.Value;
                rows[i] = sample.Row;
                cols[i] = sample.Column;
                positions[i] = sample.CenterPosition;
            }
            
            // Create a new island with compact representation
            var resultIsland = new PressureIsland(values, rows, cols, positions)
            {
                Id = -1
            };
            
            return resultIsland;
        }
        else
        {
            // Use the regular implementation for small islands
            return  new PressureIsland(combinedSamples)
            {
                Id = -1
            };
        }
    }

    /// <summary>
    /// Optimized merge for islands with compact representation
    /// </summary>
    private static PressureIsland MergeCompactIslands(
        PressureIsland.CompactSampleRepresentation a, 
        PressureIsland.CompactSampleRepresentation b)
    {
        // Copies the first Count entries of each side, a before b, then sorts the combined arrays
        // together.
        int totalCount = a.Count + b.Count;
        
        // Create arrays for the merged data
        int[] values = new int[totalCount];
        int[] rows = new int[totalCount];
        int[] columns = new int[totalCount];
        Length2d[] positions = new Length2d[totalCount];
        
        // Copy data from both islands
        Array.Copy(a.Values, 0, values, 0, a.Count);
        Array.Copy(a.Rows, 0, rows, 0, a.Count);
        Array.Copy(a.Columns, 0, columns, 0, a.Count);
        Array.Copy(a.Positions, 0, positions, 0, a.Count);
        
        Array.Copy(b.Values, 0, values, a.Count, b.Count);
        Array.Copy(b.Rows, 0, rows, a.Count, b.Count);
        Array.Copy(b.Columns, 0, columns, a.Count, b.Count);
        Array.Copy(b.Positions, 0, positions, a.Count, b.Count);
        
        // Sort by row, then column
        SortArraysByRowAndColumn(rows, columns, values, positions, totalCount);
        
        return new PressureIsland(values, rows, columns, positions) { Id = -1 };
    }

    /// <summary>
    /// Sorts the arrays by row, then column
    /// </summary>
    private static void SortArraysByRowAndColumn(
        int[] rows, 
        int[] columns, 
        int[] values, 
        Length2d[] positions, 
        int count)
    {
        // Create an array of indices
        int[] indices = new int[count];
        // Sorts one index permutation so the four arrays stay aligned. For example, rows [2,1]
        // with columns [0,5] give indices [1,0].
        for (int i = 0; i < count; i++)
        {
            indices[i] = i;
        }
        
        // Sort indices based on rows and columns
        Array.Sort(indices, (i, j) => SortIndicesByRowAndCol(rows[i], columns[i], rows[j], columns[j]));
        
        // Create temporary arrays for reordering
        int[] sortedRows = new int[count];
        int[] sortedCols = new int[count];
        int[] sortedValues = new int[count];
        Length2d[] sortedPositions = new Length2d[count];
        
        // Reorder elements based on sorted indices
        for (int i = 0; i < count; i++)
        {
            // Gathering into new arrays is needed because reordering in place would overwrite
            // entries not yet read. The results are then written back into the caller's arrays.
            int idx = indices[i];
            sortedRows[i] = rows[idx];
            sortedCols[i] = columns[idx];
            sortedValues[i] = values[idx];
            sortedPositions[i] = positions[idx];
        }
        
        // Copy back the sorted results
        Array.Copy(sortedRows, 0, rows, 0, count);
        Array.Copy(sortedCols, 0, columns, 0, count);
        Array.Copy(sortedValues, 0, values, 0, count);
        Array.Copy(sortedPositions, 0, positions, 0, count);
    }
}
