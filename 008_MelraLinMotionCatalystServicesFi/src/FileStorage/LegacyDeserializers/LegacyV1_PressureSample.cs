/*
 * One timestamped pressure grid, with cell spacing per axis. Data is indexed [row, column], so
 * Rows reads dimension 0 and Columns reads dimension 1.
 */
namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;

public sealed record LegacyV1_PressureSample
{
    public double CellSpacingMetersX { get; init; }
    public double CellSpacingMetersY { get; init; }
    public int Columns => Data.GetLength(1);
    public int[,] Data { get; init; }
    public int Rows => Data.GetLength(0);
    public TimeSpan TimeStamp { get; init; }
}
