using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Common;

public static class TestImageGeneratorExtensions
{
    /// <summary>Generates list of frames with enough frames to cover the given duration.</summary>
    /// <param name="duration">Duration of frames to create.</param>
    public static IEnumerable<Ref<IVideoFrame>> GenerateList(
      this ITestVideoFrameGenerator generator,
        TimeSpan duration, CancellationToken ct = default)
    {
        var nextFrame = generator.CreateFrame();
        var mediaTimeEnd = nextFrame.Value.MediaTimeEnd;
        yield return nextFrame;
        while (mediaTimeEnd < duration)
        {
            // Cancellation is checked before each frame after the first, so the first is produced
            // even when already cancelled.
            if (ct.IsCancellationRequested) yield break;
            nextFrame = generator.CreateFrame();
            mediaTimeEnd = nextFrame.Value.MediaTimeEnd;
            yield return nextFrame;
        }
    }

    /// <summary>Generates list of the given number of frames.</summary>
    /// <param name="numFrames">Number of frames to generate.</param>
    public static IEnumerable<Ref<IVideoFrame>> GenerateList(
      this ITestVideoFrameGenerator generator,
        int numFrames, CancellationToken ct = default)
    {
        for (var i = 0; i < numFrames; i++)
        {
            if (ct.IsCancellationRequested) yield break;
            yield return generator.CreateFrame();
        }
    }

} 
