using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Pool for the data arrays of processed pressure samples.
/// A sample from Get owns a copy of the raw data, so the raw sample can go back to its own pool
/// at once; ReturnAll gives the arrays back for reuse.
/// </summary>
public static class PressureSamplePool
{
    /// <summary>
    /// Each thread has its own stack, so arrays given back on one thread are reused only by Get on
    /// that same thread.
    /// </summary>
    private static readonly ThreadLocal<Stack<int[,]>> DataArrayPool = new(() => new Stack<int[,]>());

    /// <summary>
    /// Gets a PressureSample holding a copy of the raw sample's data, with the given cell spacing;
    /// unit, scale and time are taken over.
    /// </summary>
    public static PressureSample Get(RawPressureSample rawSample, Length2d cellSpacing)
    {
        ArgumentNullException.ThrowIfNull(rawSample, nameof(rawSample));

        var source = rawSample.Data;
        int rows = source.GetLength(0);
        int columns = source.GetLength(1);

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

        while (tempArrays.Count > 0)
        {
            availableArrays.Push(tempArrays.Pop());
        }

        dataArray ??= new int[rows, columns];

        // Every cell is overwritten, so nothing is left over from an earlier frame.
        Array.Copy(source, dataArray, source.Length);

        return new PressureSample(dataArray, cellSpacing, rawSample.Unit, rawSample.Scale, rawSample.Time);
    }

    /// <summary>
    /// Gives the data arrays of the samples back for reuse; the samples must not be read after
    /// this call.
    /// </summary>
    public static void ReturnAll(IEnumerable<PressureSample> samples)
    {
        if (samples == null) return;

        var dataArrayCollection = DataArrayPool.Value!;

        foreach (var sample in samples)
        {
            if (sample?.Data == null) continue;
            dataArrayCollection.Push(sample.Data);
        }
    }
}
