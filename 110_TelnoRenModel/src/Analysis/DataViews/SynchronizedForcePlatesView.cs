/*
 * Aligns force samples from several plates into time-matched groups, one sample per plate, each
 * tagged with its plate's layout device ID and area. Both entry points first map each descriptor
 * slot of the multi-force sensor plate version to the view with the same layout device ID, so
 * output position i always corresponds to descriptor i. Playback walks every plate's sample
 * enumerator in lockstep and emits a group whenever all current samples fall within tolerance.
 * Live turns each view's DataReceived event into an observable and feeds new batches into a
 * ring-buffered muxer, emitting the frames it returns. Tolerance is zero unless the version
 * reports independent device clocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Geometry;
using TelnoRen.Utilities.Sampling.Muxing;

namespace TelnoRen.Model.Analysis.DataViews
{
    public sealed class SynchronizedForcePlatesView : ISynchronizedForcePlatesView
    {
        /// <summary>
        /// Private, so instances come only from SynchronizeForceViewsPlayback; the live path emits
        /// sample lists instead of views.
        /// </summary>
        private SynchronizedForcePlatesView(IReadOnlyList<SynchronizedForceSamples> samples)
        {
            Samples = samples ?? throw new ArgumentNullException(nameof(samples));
        }

        public IReadOnlyList<SynchronizedForceSamples> Samples { get; }
        /// <summary>
        /// Returns groups in time order, never more than the shortest stream's sample count, and
        /// stops as soon as any stream runs out. Views whose ID matches no descriptor are ignored.
        /// </summary>
        public static SynchronizedForcePlatesView SynchronizeForceViewsPlayback(
            IReadOnlyCollection<IForcePlateView> forcePlates,
            ISensorPlateVersion sensorPlateVersion,
            DeviceLayoutSetting deviceLayoutSetting,
            int syncToleranceMs = 5)
        {
            ArgumentNullException.ThrowIfNull(forcePlates);

            if (sensorPlateVersion is not IMultiForceSensorPlateVersion multiVersion)
                throw new ArgumentException("Only multi-force plate setups are supported", nameof(sensorPlateVersion))
                    .AddData(sensorPlateVersion);

            var expectedPlateCount = multiVersion.ForcePlates.Count;
            // A quick failure before slot matching; having enough views does not guarantee every
            // descriptor ID is present, so the lookup below can still throw.
            if (forcePlates.Count < expectedPlateCount)
            {
                var availableIds = FormatAvailableIds(forcePlates);
                var expectedIds = string.Join(", ", multiVersion.ForcePlates.Select(d => $"'{d.Name}' ({d.LayoutDeviceId})"));

                var sensorPlateName = sensorPlateVersion.Name ?? string.Empty;

                throw new DeviceLayoutMissingDeviceException("Not enough force plates for sensor plate layout")
                    .AddData(sensorPlateName, nameof(sensorPlateName))
                    .AddData(forcePlates.Count, "actualPlateCount")
                    .AddData(expectedPlateCount, "plateCount")
                    .AddData(availableIds, "availableLayoutIds")
                    .AddData(expectedIds, "expectedLayoutIds");
            }

            // Resolve one IForcePlateView per descriptor slot.
            var plates = new IForcePlateView[expectedPlateCount];
            for (var slot = 0; slot < expectedPlateCount; slot++)
            {
                var descriptor = multiVersion.ForcePlates[slot];
                var targetId = descriptor.LayoutDeviceId;

                IForcePlateView? match = null;
                // The first view with the target ID wins; later views sharing that ID are never
                // used.
                foreach (var candidate in forcePlates)
                {
                    if (candidate.LayoutDeviceId == targetId)
                    {
                        match = candidate;
                        break;
                    }
                }

                if (match is null)
                {
                    var availableIds = FormatAvailableIds(forcePlates);
                    var sensorPlateName = sensorPlateVersion.Name ?? string.Empty;
                    var descriptorName = descriptor.Name ?? string.Empty;

                    throw new DeviceLayoutMissingDeviceException("Force plate with expected layout device ID not found")
                        .AddData(sensorPlateName, nameof(sensorPlateName))
                        .AddData(descriptorName, "descriptorName")
                        .AddData(targetId, "targetId")
                        .AddData(slot, "slotIndex")
                        .AddData(expectedPlateCount, "plateCount")
                        .AddData(availableIds, "availableLayoutIds");
                }

                plates[slot] = match;
            }

            // With a shared clock the plates must agree exactly, apart from the 0.1 ms floor
            // applied below.
            var tolerance = sensorPlateVersion.HasIndependentDeviceClocks
                ? syncToleranceMs.ms()
                : TimeSpan.Zero;

            // Pre-resolve per-plate metadata outside the loop.
            var layoutDeviceIds = new Guid[expectedPlateCount];
            var layoutAreas = new RectWithUnits[expectedPlateCount];
            for (var i = 0; i < expectedPlateCount; i++)
            {
                // The ID stored with each sample is read from the view's DeviceLayoutSetting,
                // resolved once here instead of per group.
                layoutDeviceIds[i] = plates[i].DeviceLayoutSetting.LayoutDeviceId;
                layoutAreas[i] = plates[i].TotalAreaRect;
            }

            var enumerators = new IEnumerator<ForceSample>[expectedPlateCount];
            var hasValue = new bool[expectedPlateCount];
            for (var i = 0; i < expectedPlateCount; i++)
            {
                enumerators[i] = plates[i].Data.GetEnumerator();
                // Primes each enumerator; an empty stream leaves its flag false, so the loop never
                // runs and the result is empty.
                hasValue[i] = enumerators[i].MoveNext();
            }

            var synced = new List<SynchronizedForceSamples>();

            try
            {
                // Floors the tolerance at 0.1 ms, so with zero tolerance samples at 10.00 and
                // 10.05 ms still count as simultaneous.
                var toleranceMs = Math.Max(0.1, tolerance.TotalMilliseconds);

                while (AllTrue(hasValue))
                {
                    // Anchor on the latest start time across the streams.
                    var maxTime = enumerators[0].Current.Time;
                    for (var i = 1; i < expectedPlateCount; i++)
                    {
                        if (enumerators[i].Current.Time > maxTime)
                            maxTime = enumerators[i].Current.Time;
                    }

                    // Advance any plate that's missing the anchor.
                    var ok = true;
                    // Drops samples lagging the anchor by more than tolerance. Example with 5 ms
                    // tolerance and current times 100, 103 and 110: the anchor is 110, so plate 0
                    // (10 ms behind) and plate 1 (7 ms behind) each advance until within 5 ms of
                    // 110.
                    for (var i = 0; i < expectedPlateCount; i++)
                    {
                        while (hasValue[i] && (maxTime - enumerators[i].Current.Time).TotalMilliseconds > toleranceMs)
                            hasValue[i] = enumerators[i].MoveNext();

                        // One exhausted stream ends synchronization for all plates, because a
                        // complete group is no longer possible.
                        if (!hasValue[i])
                        {
                            ok = false;
                            break;
                        }
                    }

                    if (!ok)
                        break;

                    // Advancing can move a stream past the anchor, so the streams are checked
                    // against slot 0's sample rather than assumed aligned.
                    var anchorSample = enumerators[0].Current;
                    var allInSync = true;
                    for (var i = 1; i < expectedPlateCount; i++)
                    {
                        if (Math.Abs((enumerators[i].Current.Time - anchorSample.Time).TotalMilliseconds) > toleranceMs)
                        {
                            allInSync = false;
                            break;
                        }
                    }

                    if (allInSync)
                    {
                        var samplesWithLayout = new ForceSampleWithLayout[expectedPlateCount];
                        for (var i = 0; i < expectedPlateCount; i++)
                        {
                            samplesWithLayout[i] = new ForceSampleWithLayout(
                                enumerators[i].Current,
                                layoutDeviceIds[i],
                                layoutAreas[i]);
                        }

                        // Slot 0's sample time becomes the group time.
                        synced.Add(new SynchronizedForceSamples(anchorSample.Time, deviceLayoutSetting, samplesWithLayout));

                        // All streams advance together, so each sample appears in at most one
                        // group.
                        for (var i = 0; i < expectedPlateCount; i++)
                            hasValue[i] = enumerators[i].MoveNext();
                    }
                    else
                    {
                        // The streams disagreed on the anchor time — advance the earliest one and retry.
                        var earliestIdx = 0;
                        // Dropping the earliest sample narrows the spread; every pass advances at
                        // least one enumerator, so the loop always ends.
                        for (var i = 1; i < expectedPlateCount; i++)
                        {
                            if (enumerators[i].Current.Time < enumerators[earliestIdx].Current.Time)
                                earliestIdx = i;
                        }
                        hasValue[earliestIdx] = enumerators[earliestIdx].MoveNext();
                    }
                }
            }
            finally
            {
                // Disposes the enumerators even if a view's data source throws mid-walk.
                for (var i = 0; i < expectedPlateCount; i++)
                    enumerators[i].Dispose();
            }

            return new SynchronizedForcePlatesView(synced);
        }

        /// <summary>
        /// A view whose ID matches no descriptor is ignored, and if two sources share an ID the
        /// later one fills the slot. Throws immediately for any unfilled slot. The muxer and
        /// last-enqueued array are created once per call, so every subscription to the returned
        /// observable feeds the same state.
        /// </summary>
        public static IObservable<IReadOnlyList<SynchronizedForceSamples>> SynchronizeForceViewsLive(
            IEnumerable<(AnalysisLiveSourceForcePlate forcePlate, ForcePlateDataViewLive forcePlateLive)> forcePlates,
            IMultiForceSensorPlateVersion sensorPlateVersion,
            DeviceLayoutSetting deviceLayoutSetting,
            int syncToleranceMs = 5)
        {
            var descriptors = sensorPlateVersion.ForcePlates;
            var plateCount = descriptors.Count;

            var resolvedViews = new ForcePlateDataViewLive?[plateCount];
            foreach (var (source, view) in forcePlates)
            {
                for (var slot = 0; slot < plateCount; slot++)
                {
                    if (source.Info.LayoutDeviceId == descriptors[slot].LayoutDeviceId)
                    {
                        resolvedViews[slot] = view;
                        break;
                    }
                }
            }

            for (var slot = 0; slot < plateCount; slot++)
            {
                if (resolvedViews[slot] is null)
                {
                    // The sources are enumerated a second time here, only to build the error
                    // details.
                    var receivedIds = FormatGuidList(
                        forcePlates
                            .Select(plate => plate.forcePlate.Info.LayoutDeviceId)
                            .Where(id => id != Guid.Empty));

                    var descriptorName = descriptors[slot].Name ?? string.Empty;
                    Guid targetId = descriptors[slot].LayoutDeviceId;

                    throw new DeviceLayoutMissingDeviceException("Force plate with expected layout device ID not found")
                        .AddData(descriptorName, "descriptorName")
                        .AddData(targetId, "targetId")
                        .AddData(slot, "slotIndex")
                        .AddData(plateCount, "plateCount")
                        .AddData(receivedIds, "receivedLayoutIds");
                }
            }

            var sourceObservables = new IObservable<IForcePlateView?>[plateCount];
            for (var i = 0; i < plateCount; i++)
            {
                // Every slot is known to be filled, because the loop above throws otherwise.
                var buf = resolvedViews[i]!;

                // StartWith seeds each stream with null so CombineLatest can start;
                // results are only produced once every plate has delivered data.
                sourceObservables[i] = Observable.FromEvent<IForcePlateView?>(
                    eventHandler => buf.DataReceived += eventHandler,
                    eventHandler => buf.DataReceived -= eventHandler
                ).StartWith((IForcePlateView?)null);
            }
            // Channel index equals descriptor slot, so frame[i] and views[i] refer to the same
            // plate.
            var channelIds = Enumerable.Range(0, plateCount).ToArray();
            var tolerance = sensorPlateVersion.HasIndependentDeviceClocks
                ? syncToleranceMs.ms()
                : TimeSpan.Zero;

            var muxer = new RingBufferedMultiChannelFrameMuxer<ForceSample>(
                bufferLength: 3000,
                channelIndices: channelIds,
                syncTolerance: tolerance);

            // CombineLatest re-emits the whole array whenever any one plate fires; comparing
            // references keeps unchanged plates' batches from being enqueued into the muxer again.
            var lastEnqueuedViews = new IForcePlateView?[plateCount];

            return sourceObservables
                .CombineLatest(views =>
                {
                    // Until every plate has delivered at least one batch this yields null, which
                    // WhereNotNull discards.
                    if (views.Any(v => v is null))
                        return null;

                    for (var i = 0; i < plateCount; i++)
                    {
                        if (!ReferenceEquals(views[i], lastEnqueuedViews[i]))
                        {
                            muxer.EnqueueChannelSamples(i, views[i]!.Data);
                            lastEnqueuedViews[i] = views[i];
                        }
                    }

                    // Handling of frames missing on some channels is left to the muxer's Skip
                    // strategy.
                    var frames = muxer.Mux(MissingFrameMuxStrategy.Skip);

                    // When no frames are ready this is an empty array, not null, so subscribers
                    // can receive empty batches.
                    var results = new SynchronizedForceSamples[frames.Count];
                    for (var frameIndex = 0; frameIndex < frames.Count; frameIndex++)
                    {
                        var frame = frames[frameIndex];
                        var samplesWithLayout = new ForceSampleWithLayout[plateCount];

                        for (var channelId = 0; channelId < plateCount; channelId++)
                        {
                            // Layout ID and area come from the most recent view for the channel,
                            // not necessarily the batch that supplied this sample.
                            samplesWithLayout[channelId] = new ForceSampleWithLayout(
                                frame[channelId],
                                views[channelId]!.LayoutDeviceId,
                                views[channelId]!.TotalAreaRect);
                        }

                        // As in playback, channel 0's sample time stamps the group.
                        results[frameIndex] = new SynchronizedForceSamples(
                            frame[0].Time,
                            deviceLayoutSetting,
                            samplesWithLayout);
                    }

                    return results;
                })
                .WhereNotNull();
        }

        /// <summary>
        /// Returns false as soon as any stream has been exhausted.
        /// </summary>
        private static bool AllTrue(bool[] flags)
        {
            for (var i = 0; i < flags.Length; i++)
                if (!flags[i])
                    return false;
            return true;
        }

        private static string FormatAvailableIds(IReadOnlyCollection<IForcePlateView> forcePlates)
        {
            var ids = forcePlates.Select(fp => fp.LayoutDeviceId);
            return FormatGuidList(ids);
        }

        private static string FormatGuidList(IEnumerable<Guid> ids)
        {
            var list = ids.ToList();
            return list.Count == 0 ? "<none>" : string.Join(", ", list);
        }
    }
}
