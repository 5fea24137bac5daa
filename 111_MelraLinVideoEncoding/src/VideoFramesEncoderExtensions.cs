/*
 * Encodes a sequence of video frame references on a scheduler created for the call, and returns
 * how many frames the encoder produced. There are two overloads. One takes a blocking collection
 * and consumes it until its producer completes adding. The other takes a plain enumerable and
 * checks that frame start times strictly increase. Both open an encoding session, dispose every
 * frame after use, and check for cancellation only once the input is drained.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;
using System.Collections.Concurrent;
namespace MelraLin.Video.Encoding;
public static class VideoFramesEncoderExtensions
{
    public static async Task<int> EncodeFramesAsync(this VideoFramesEncoder  videoFramesEncoder, BlockingCollection<IRef<IVideoFrame>> videoFrames , 
        TimeSpan startTime, IProgress<int> progress = null, CancellationToken ct= default)
    {
        using var scheduler = new LowPriorityTaskScheduler(1, ApartmentState.MTA, ThreadPriority.Lowest);
        var t = new TaskFactory(scheduler);
        // The await sits inside the using scope, so the scheduler stays alive until the encoding
        // task completes and is then disposed.
        return await t.StartNew(() =>
        {
            using var encoder = videoFramesEncoder.StartEncoding(ct);
            foreach (var frameR in videoFrames.GetConsumingEnumerable())
            {
                using (frameR)
                {
                    // On cancellation the loop keeps draining instead of breaking, so every
                    // remaining frame is still disposed.
                    if (ct.IsCancellationRequested)
                        continue;
                    encoder.EncodeVideoFrame(frameR, -startTime, progress);
                }
            }

            // Cancellation ends the call with an exception rather than a partial count.
            ct.ThrowIfCancellationRequested();
            return encoder.NumEncodedVideoFrames;

        },ct);
    }

    public static async Task<int> EncodeFramesAsync(this VideoFramesEncoder videoFramesEncoder, IEnumerable<IRef<IVideoFrame>> videoFrames,
        TimeSpan startTime, IProgress<int> progress = null, CancellationToken ct = default)
    {
        using var scheduler = new LowPriorityTaskScheduler(1, ApartmentState.MTA, ThreadPriority.Lowest);
        var t = new TaskFactory(scheduler);
        return await t.StartNew(() =>
        {
            var checker = new MonotonicCheckerIncreasingStrictLong();
            using var encoder = videoFramesEncoder.StartEncoding(ct);
            foreach (var frameR in videoFrames)
            {
                using (frameR)
                {
                    if (ct.IsCancellationRequested)
                        continue;
                    // Start ticks must strictly increase, so a frame at 100 ticks followed by
                    // another at 100 fails the assertion.
                    checker.AssertMonotonicNext(frameR.Value.MediaTimeStart.Ticks);
                    encoder.EncodeVideoFrame(frameR, -startTime, progress);
                }
            }

            ct.ThrowIfCancellationRequested();
            return encoder.NumEncodedVideoFrames;

        }, ct);
    }

}
