/*
 * Immutable unsharp-mask settings with separate kernel sizes and amounts for luma and chroma.
 * Chroma amount defaults to zero.
 */
namespace MelraLin.Video.Core;

public sealed record VideoUnsharpFilter
{
    public int LumaSizeX { get; init; } = 5;
    public int LumaSizeY { get; init; } = 5;

    public float LumaAmount { get; init; } = 1.0f;
    public int ChromaSizeX { get; init; } = 5;
    public int ChromaSizeY { get; init; } = 5;
    public float ChromaAmount { get; init; } = 0.0f;
}
