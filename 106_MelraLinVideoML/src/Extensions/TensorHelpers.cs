/*
 * Converts a tensor buffer into bytes, choosing the conversion by the element type T.
 */
namespace MelraLin.Video.ML.Extensions;

public static class TensorHelpers
{
    /// <summary>
    /// length counts elements, not bytes. Both pointers must cover that many elements of their
    /// types.
    /// </summary>
    public static unsafe void ConvertTensorToByte<T>(nint srcPtr, nint destPtr, int length) where T : unmanaged
    {
        if (typeof(T) == typeof(float))
        {
            var src = (float*)srcPtr;
            var dest = (byte*)destPtr;

            for (var i = 0; i < length; i++)
            {
                var normalized = src[i];
                // Maps the range [-1, 1] onto [0, 255] with truncation: -1 gives 0, 0 gives 127
                // and 1 gives 255. Values outside the range are not clamped.
                dest[i] = (byte)((normalized + 1.0f) * 127.5f);
            }
        }
        else if (typeof(T) == typeof(Half))
        {
            var src = (Half*)srcPtr;
            var dest = (byte*)destPtr;

            for (var i = 0; i < length; i++)
            {
                var normalized = (float)src[i];
                dest[i] = (byte)((normalized + 1.0f) * 127.5f);
            }
        }
        else if (typeof(T) == typeof(byte))
        {
            var src = (byte*)srcPtr;
            var dest = (byte*)destPtr;

            // Byte tensors are copied unchanged.
            for (var i = 0; i < length; i++)
            {
                dest[i] = src[i];
            }
        }
        else
        {
            throw new ArgumentException($"Unsupported tensor type: {typeof(T)}");
        }
    }
}
