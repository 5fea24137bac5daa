/*
 * Holds per-axis chroma subsampling factors, each at least 1, and compares them by value.
 */
using System;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.Core;

public readonly record struct ChromaAlignment
{
    private readonly int _horizontal;
    private readonly int _vertical;

    public ChromaAlignment(int horizontal, int vertical)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(horizontal, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(vertical, 1);
        _horizontal = horizontal;
        _vertical = vertical;
    }

    /// <summary>
    /// A default-constructed struct skips the constructor and leaves both fields at zero; Math.Max
    /// reports them as 1, so default(ChromaAlignment) equals None.
    /// </summary>
    public int Horizontal => Math.Max(_horizontal, 1);
    public int Vertical => Math.Max(_vertical, 1);

    public bool Equals(ChromaAlignment other)
    {
        return Horizontal == other.Horizontal && Vertical == other.Vertical;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Horizontal, Vertical);
    }

    /// <summary>
    /// Standard format for Y (full resolution)
    /// </summary>
    public static readonly ChromaAlignment None = new(1, 1);

    /// <summary>
    /// Standard format for U and V chroma
    /// </summary>
    public static readonly ChromaAlignment Unknown = new(2, 2);

    /// <summary>
    /// Each factor is 2 to the given power, so FromLog2(1, 0) gives (2, 1); a power of 31 makes 1
    /// &lt;&lt; 31 negative, and the constructor then throws.
    /// </summary>
    public static ChromaAlignment FromLog2(int log2ChromaWidth, int log2ChromaHeight)
    {
        return new ChromaAlignment(
            horizontal: 1 << log2ChromaWidth,
            vertical: 1 << log2ChromaHeight);
    }
}
