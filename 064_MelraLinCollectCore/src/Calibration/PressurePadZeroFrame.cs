namespace MelraLin.Collect.Core.Calibration;

/// <summary>
/// The zero level of every cell of a pressure pad, in rows by columns as the samples are.
/// </summary>
public sealed class PressurePadZeroFrame
{
    public PressurePadZeroFrame(double[,] array)
    {
        Array = array ?? throw new ArgumentNullException(nameof(array));
    }

    /// <summary>
    /// Zero level per cell; the first index is the row, the second the column.
    /// </summary>
    public double[,] Array { get; }
}
