/*
 * Thins a time-stamped sequence to about one sample per 1/targetSampleRate seconds, lazily as it
 * is enumerated.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities;

public static class TimeSampleUtils
{
    public static IEnumerable<TSample> DownSampleBySkip<TSample>(IEnumerable<TSample> samples, double targetSampleRate)
        where TSample : ITimeSample<TSample>
    {
        // At 10 Hz this is 0.1 s, or 1,000,000 ticks per bucket.
        var bucketSize = TimeSpan.FromSeconds(1 / targetSampleRate).Ticks;
        var buckets = BucketUtils.GroupIntoBucketsBy(samples, s=>s.Time.Ticks, bucketSize);

        foreach (var (ticks, bucket) in buckets)
        {
            BucketUtils.GetCenteredBucketRange(ticks, bucketSize, out _, out var bucketCenterTicks, out _);
            // Each bucket yields the sample nearest the center ticks from GetCenteredBucketRange,
            // re-stamped with that center time.
            yield return bucket.GetNearestBy(bucketCenterTicks,  s=>s.Time.Ticks).WithTime(TimeSpan.FromTicks(bucketCenterTicks));
        }
    }
}
