/*
 * Extends a SAMResult with a float output mask: the constructor stores the given array as is and
 * copies the corners plus the corner-detection, encoder and decoder timings from another result.
 */
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.Core.ML;
public sealed record SAMResultWithMask : SAMResult
{
    public SAMResultWithMask(float[] outputMask, SAMResult result)
    {
        OutputMask = outputMask;
        Corners = result.Corners;
        CornerDetectionElapsedMilliseconds = result.CornerDetectionElapsedMilliseconds;
        EncoderElapsedMilliseconds = result.EncoderElapsedMilliseconds;
        DecoderElapsedMilliseconds = result.DecoderElapsedMilliseconds;
    }

    public float[] OutputMask { get; init; }
}
