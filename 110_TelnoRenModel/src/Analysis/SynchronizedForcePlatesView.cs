/*
 * Pairs samples from a dual force plate setup's front and back plates into time-aligned
 * SynchronizedForceSamples, either once from recorded views or continuously from live views. Both
 * paths first find the front and back plate by comparing layout device ids with those held by the
 * DualForceSensorPlateVersion, and throw DeviceLayoutMissingDeviceException when either is absent.
 * The recorded path joins the two sample lists on timestamp. The live path turns each plate's
 * DataReceived event into an observable and feeds both into one two-channel muxer, whose aligned
 * frames become the output batches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Utilities.Sampling.Muxing;

namespace TelnoRen.Model.Analysis
{
    public class SynchronizedForcePlatesView
    {
        private SynchronizedForcePlatesView(IReadOnlyList<SynchronizedForceSamples> samples)
        {
            Samples = samples ?? throw new ArgumentNullException(nameof(samples));
        }

        public IReadOnlyList<SynchronizedForceSamples> Samples { get; }

        public static SynchronizedForcePlatesView SynchronizeForceViews(
            IReadOnlyCollection<IForcePlateView> forcePlates,
            ISensorPlateVersion sensorPlateVersion,
            DeviceLayoutSetting deviceLayoutSetting
        )
        {
            if (forcePlates == null)
            {
                throw new ArgumentNullException(nameof(forcePlates));
            }

            var dfpSp = sensorPlateVersion as DualForceSensorPlateVersion;
            if (dfpSp == null)
            {
                throw new ArgumentException("Only dual force plate setups are supported", nameof(sensorPlateVersion)).AddVar(() => sensorPlateVersion);
            }

            // Having two or more views does not guarantee a match: the lookups below still throw
            // if an expected id is absent, and with duplicate ids FirstOrDefault takes the first
            // view.
            if (forcePlates.Count < 2)
            {
                throw new DeviceLayoutMissingDeviceException($"Not enough force plates, found {forcePlates.Count}, but we require 2");
            }

            var frontPlate = forcePlates.FirstOrDefault(v => v.LayoutDeviceId == dfpSp.LayoutFrontForcePlateId);
            if (frontPlate == null)
            {
                throw new DeviceLayoutMissingDeviceException()
                    .AddVar(() => dfpSp.LayoutFrontForcePlateId);
            }

            var backPlate = forcePlates.FirstOrDefault(v => v.LayoutDeviceId == dfpSp.LayoutBackForcePlateId);
            if (backPlate == null)
            {
                throw new DeviceLayoutMissingDeviceException()
                    .AddVar(() => dfpSp.LayoutBackForcePlateId);
            }

            // Timestamps are compared through an ImpreciseComparerTimeSpan built with a 0.1 ms
            // span rather than by exact equality. As with any Join, a front sample with no
            // matching back sample is dropped, and a front sample matching several back samples
            // yields one output per match, each stamped with the front sample's time.
            var comparer = new ImpreciseComparerTimeSpan(0.1d.ms());
            return new SynchronizedForcePlatesView(
                frontPlate.Data
                .Select(v => new ForceSampleWithLayout(v, frontPlate.DeviceLayoutSetting.LayoutDeviceId, frontPlate.PhysicalLayoutRect))
                .Join(
                    backPlate.Data
                        .Select(v => new ForceSampleWithLayout(v, backPlate.DeviceLayoutSetting.LayoutDeviceId, backPlate.PhysicalLayoutRect)),
                    v => v.Force.Time,
                    v => v.Force.Time,
                    (front, back) => new SynchronizedForceSamples(front.Force.Time, deviceLayoutSetting, front, back),
                    comparer
                ).ToList()
            );
        }

        /// <summary>
        /// Live path: the returned observable emits one array of synchronized samples each time
        /// either plate reports new data, but only once both plates have reported at least once.
        /// </summary>
        public static IObservable<IReadOnlyList<SynchronizedForceSamples>> CreateSynchronizedForceData(
            IEnumerable<(AnalysisLiveSourceForcePlate, ForcePlateDataViewLive)> forcePlates,
            DualForceSensorPlateVersion dualForceSensorPlateVersion,
            DeviceLayoutSetting deviceLayoutSetting
        )
        {
            ForcePlateDataViewLive front = null;
            ForcePlateDataViewLive back = null;
            // Later entries overwrite earlier ones, so with repeated ids the last matching view
            // wins.
            foreach (var (forcePlate, dataView) in forcePlates)
            {
                if (forcePlate.Info.LayoutDeviceId == dualForceSensorPlateVersion.LayoutFrontForcePlateId)
                {
                    front = dataView;
                }

                if (forcePlate.Info.LayoutDeviceId == dualForceSensorPlateVersion.LayoutBackForcePlateId)
                {
                    back = dataView;
                }
            }

            if (front == null || back == null)
            {
                // Builds the message text from the received plates whose layout device id is not
                // Guid.Empty.
                var idsReceived = string.Join(", ", forcePlates
                    .Select(plate => plate.Item1)
                    .Where(t => t.Info.LayoutDeviceId != Guid.Empty)
                    .Select(g => g.ToString()));

                throw new DeviceLayoutMissingDeviceException(
                    $"Could not identify either the front or back plate force plate views. Received Layout Device IDs are {idsReceived}"
                );
            }

            // Seeding each stream with a null lets CombineLatest start without waiting for both
            // sources, and the null check inside then holds back output until both plates have
            // delivered a view.
            var frontSamples = Observable.FromEvent<IForcePlateView>(
                    v => front.DataReceived += v,
                    v => front.DataReceived -= v
                )
                .StartWith(default(IForcePlateView));

            var backSamples = Observable.FromEvent<IForcePlateView>(
                    v => back.DataReceived += v,
                    v => back.DataReceived -= v
                )
                .StartWith(default(IForcePlateView));

            // One muxer is created per call and captured by the closure, so every subscription to
            // the result feeds the same ring buffers. Channel 0 carries front samples and channel
            // 1 back samples, which is why v[0] and v[1] below map to front and back.
            var muxer = new RingBufferedMultiChannelFrameMuxer<ForceSample>(3000, new[] { 0, 1 });

            return frontSamples.CombineLatest(backSamples, (f, b) =>
                {
                    // Returning null here, rather than an empty array, is what lets WhereNotNull
                    // drop the startup combinations.
                    if (f == null || b == null) return null;

                    muxer.EnqueueChannelSamples(0, f.Data);
                    muxer.EnqueueChannelSamples(1, b.Data);
                    // Each muxed frame becomes one SynchronizedForceSamples stamped with the front
                    // sample's time, with each plate's rect taken from its layout relative to the
                    // sensor plate version.
                    return muxer.Mux()
                        .Select(v =>
                        {
                            return new SynchronizedForceSamples(
                                v[0].Time,
                                deviceLayoutSetting,
                                new ForceSampleWithLayout(v[0], front.ForcePlateLayout.LayoutDeviceId, front.ForcePlateLayout.GetRectLocal(dualForceSensorPlateVersion)),
                                new ForceSampleWithLayout(v[1], back.ForcePlateLayout.LayoutDeviceId, back.ForcePlateLayout.GetRectLocal(dualForceSensorPlateVersion))
                            );
                        })
                        .ToArray();
                })
                .WhereNotNull();
        }
    }
}
