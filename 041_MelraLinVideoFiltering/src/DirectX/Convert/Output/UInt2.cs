/*
 * Pairs two unsigned integers in a value type with value equality.
 */
namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

public record struct UInt2(uint X, uint Y);
