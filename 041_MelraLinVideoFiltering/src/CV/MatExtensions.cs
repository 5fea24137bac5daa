/*
 * Unsafe accessors for a Mat's raw memory: a typed span over all its elements, and reading or
 * writing a single double at (row, col). Offsets are row times Cols times ElementSize plus col
 * times ElementSize, with no bounds or type checks.
 */
using Emgu.CV;

namespace MelraLin.Video.Filtering.CV;

public static class MatExtensions
{
    public static unsafe Span<T> AsSpan<T>(this Mat mat)
    {
        void* ptr = mat.DataPointer.ToPointer();
        // The span holds Total elements, so T must match the Mat's element type.
        var span = new Span<T>(ptr, (int)mat.Total);
        return span;
    }

    public static unsafe double GetValue(this Mat mat, int row, int col)
    {
        // For a 3x1 double Mat, (0,2) lands at 0 + 2×8 = 16 bytes, the third value.
        var dataPointer = mat.DataPointer + row * mat.Cols * mat.ElementSize + col * mat.ElementSize;
        var result = (double*)dataPointer;

        return result[0];
    }

    public static unsafe void SetValue(this Mat mat, int row, int col, double value)
    {
        var dataPointer = mat.DataPointer + row * mat.Cols * mat.ElementSize + col * mat.ElementSize;
        var result = (double*)dataPointer;

        result[0] = value;
    }
}
