using MelraLin.MotionCatalyst.DomainModel.Types;
using System.Collections.Generic;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Provides thread-safe pooling for pressure islands
/// </summary>
public static class PressureIslandPool
{
    // Thread-local array pools to avoid contention
    private static readonly ThreadLocal<Stack<int[]>> ValuesPool = new(() => new Stack<int[]>());
    /// <summary>
    /// Each thread has its own stacks, so an island returned on one thread is only handed out again
    /// by Get on that same thread.
    /// </summary>
    private static readonly ThreadLocal<Stack<int[]>> RowsPool = new(() => new Stack<int[]>());
    private static readonly ThreadLocal<Stack<int[]>> ColumnsPool = new(() => new Stack<int[]>());
    private static readonly ThreadLocal<Stack<Length2d[]>> PositionsPool = new(() => new Stack<Length2d[]>());
    private static readonly ThreadLocal<Stack<PressureIsland>> IslandPool = new(() => new Stack<PressureIsland>());

    /// <summary>
    /// Gets a pressure island from the thread-local pool with compact representation
    /// </summary>
    public static PressureIsland Get(
        int[] values, 
        int[] rows, 
        int[] columns, 
        Length2d[] positions)
    {
        // A pooled island is reset to use the caller's arrays without copying them, and keeps its
        // previous Id.
        if (IslandPool.Value!.Count > 0)
        {
            var island = IslandPool.Value.Pop();
            island.Reset(values, rows, columns, positions);
            return island;
        }
        
        return new PressureIsland(values, rows, columns, positions);
    }

    /// <summary>
    /// Creates a pressure island from a list of samples using the pool
    /// </summary>
    public static PressureIsland Get(List<CellSample> samples)
    {
        // Null or empty input gets a new list-based island, not a pooled one.
        if (samples == null || samples.Count == 0)
            return new PressureIsland();
        
        int count = samples.Count;
        
        // Get arrays from pool
        int[] values = GetArray(ValuesPool.Value!, count);
        int[] rows = GetArray(RowsPool.Value!, count);
        int[] columns = GetArray(ColumnsPool.Value!, count);
        Length2d[] positions = GetArray(PositionsPool.Value!, count);
        
        // Fill arrays
        for (int i = 0; i < count; i++)
        {
            var sample = samples[i];
            values[i] = sample.Value;
            rows[i] = sample.Row;
            columns[i] = sample.Column;
            positions[i] = sample.CenterPosition;
        }
        
        // Get island from pool
        if (IslandPool.Value!.Count > 0)
        {
            var island = IslandPool.Value.Pop();
            island.Reset(values, rows, columns, positions);
            return island;
        }
        
        return new PressureIsland(values, rows, columns, positions);
    }

    /// <summary>
    /// Returns a pressure island to the thread-local pool
    /// </summary>
    public static void Return(PressureIsland island)
    {
        // Null is ignored. The island is not cleared here; it keeps its data until Get resets it.
        if (island == null) return;
        
        // Return to the thread-local pool
        IslandPool.Value!.Push(island);
    }
    
    public static void ReturnAll(IEnumerable<PressureIsland> islands)
    {
        if (islands == null) return;

        foreach (var island in islands)
        {
            Return(island);
        }
    }
    
    /// <summary>
    /// Chosen over the IEnumerable overload for lists and arrays, and walks them by index.
    /// </summary>
    public static void ReturnAll(IReadOnlyList<PressureIsland> islands)
    {
        if (islands == null) return;

        for (var i = 0; i < islands.Count; i++)
        {
            Return(islands[i]);
        }
    }

    /// <summary>
    /// Gets an array from the pool or creates a new one
    /// </summary>
    private static T[] GetArray<T>(Stack<T[]> pool, int requiredSize)
    {
        T[]? array = null;
        
        // Find an array with a size that is not too small
        var tempStack = new Stack<T[]>();
        // Takes the first pooled array that is at least requiredSize long, which may be longer.
        // Smaller arrays popped on the way are pushed back in their original order.
        while (pool.Count > 0)
        {
            var candidate = pool.Pop();
            if (candidate.Length >= requiredSize)
            {
                array = candidate;
                break;
            }
            
            // If it's too small, add it to the temp stack
            tempStack.Push(candidate);
        }
        
        // Put back the smaller arrays we found
        while (tempStack.Count > 0)
        {
            pool.Push(tempStack.Pop());
        }
        
        // If no suitable array was found, create a new one
        if (array == null)
        {
            // A newly created array is exactly requiredSize long.
            array = new T[requiredSize];
        }
        
        return array;
    }
}
