/*
 * Hands out one shared TaskFactory per concurrency limit, each backed by a
 * LowPriorityTaskScheduler with that many lowest-priority MTA threads. h264_nvenc gets 2 threads
 * unless NvidiaSessionLimitPatcher reports a patch. Other codecs get 4.
 */
using System.Collections.Concurrent;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Encoder.Profiles;

namespace MelraLin.Video.Encoding;

public static class TaskFactoryWithConcurrencyLimitCache
{
    static readonly ConcurrentDictionary<int, TaskFactory> Cache = new();

    static TaskFactory CreateInstance(int i) =>
        new(new LowPriorityTaskScheduler(i, ApartmentState.MTA, ThreadPriority.Lowest));

    public static TaskFactory GetTaskFactory(FFEncoderOptions ffEncoderOptions)
    {
        int maxConcurrentHWEncodes = 4;
        if (ffEncoderOptions.VideoAvCodecName == "h264_nvenc")
        {
            maxConcurrentHWEncodes = NvidiaSessionLimitPatcher.IsPatched ? 4 : 2;
        }

        return Cache.GetOrAdd(maxConcurrentHWEncodes, CreateInstance);
    }
}
