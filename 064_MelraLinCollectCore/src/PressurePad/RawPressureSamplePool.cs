using UnitsNet.Units;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Memory-efficient pool for raw pressure sample instances.
/// Implements automatic object pooling to minimize GC pressure in high-frequency scenarios.
/// </summary>
public static class RawPressureSamplePool
{
    /// <summary>
    /// Each thread has its own stack, so arrays given back on one thread are reused only by Get on
    /// that same thread.
    /// </summary>
    private static readonly ThreadLocal<Stack<int[,]>> DataArrayPool = new(() => new Stack<int[,]>());

    /// <summary>
    /// Get a RawPressureSample from the appropriate pool or create a new one.
    /// </summary>
    public static RawPressureSample Get(
        int rows,
        int columns,
        PressureUnit? unit,
        double scale,
        TimeSpan time)
    {
        // Try to find a suitable cached array
        var availableArrays = DataArrayPool.Value!;
        int[,]? dataArray = null;

        // Arrays of a different shape are set aside and pushed back afterwards, so the stack keeps
        // them for later requests.
        var tempArrays = new Stack<int[,]>();
        while (availableArrays.Count > 0 && dataArray == null)
        {
            var candidate = availableArrays.Pop();
            if (candidate.GetLength(0) == rows && candidate.GetLength(1) == columns)
            {
                dataArray = candidate;
            }
            else
            {
                tempArrays.Push(candidate);
            }
        }

        // Restore any other arrays back to cache
        while (tempArrays.Count > 0)
        {
            availableArrays.Push(tempArrays.Pop());
        }

        dataArray ??= new int[rows, columns];

        // Both reused and new arrays are handed out zeroed, so callers never see data left over
        // from an earlier frame.
        Array.Clear(dataArray);

        return new RawPressureSample(dataArray, unit, scale, time);
    }

    /// <summary>
    /// Return a RawPressureSample to its appropriate pool for later reuse.
    /// </summary>
    public static void Return(RawPressureSample sample)
    {
        if (sample?.Data == null) return;

        // Always return typed arrays to the pool
        DataArrayPool.Value!.Push(sample.Data);
    }

    /// <summary>
    /// Return multiple RawPressureSamples to their pools in bulk for efficiency.
    /// </summary>
    public static void ReturnAll(IEnumerable<RawPressureSample> samples)
    {
        if (samples == null) return;

        var dataArrayCollection = DataArrayPool.Value!;

        foreach (var sample in samples)
        {
            if (sample?.Data == null) continue;
            dataArrayCollection.Push(sample.Data);
        }
    }

    /// <summary>
    /// Creates a pooled copy of a standard pressure sample.
    /// </summary>
    public static RawPressureSample FromPressureSample(PressureSample source)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));

        var pooled = Get(
            source.Rows,
            source.Columns,
            source.Unit,
            source.Scale,
            source.Time);

        // Assumes the target has the source's shape, which Get guarantees through Rows and
        // Columns.
        CopyDataFrom(source.Data, pooled.Data);
        return pooled;
    }

    /// <summary>
    /// Copy pressure data from one array to another.
    /// </summary>
    private static void CopyDataFrom(int[,] source, int[,] target)
    {
        int rows = source.GetLength(0);
        int cols = source.GetLength(1);
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
                target[r, c] = source[r, c];
    }

    /// <summary>
    /// Same as the IEnumerable overload but skips an empty list; a List argument binds here.
    /// </summary>
    public static void ReturnAll(IReadOnlyList<RawPressureSample> samples)
    {
        if (samples == null || samples.Count == 0) return;

        var dataArrayCollection = DataArrayPool.Value!;

        foreach (var sample in samples)
        {
            if (sample?.Data == null) continue;
            dataArrayCollection.Push(sample.Data);
        }
    }
}
