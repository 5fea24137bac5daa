/*
 * Pairs the baseball front-plate and back-plate force samples whose times match within 0.1 ms and
 * keeps the pairs in an in-memory list. The static factory finds the two plates by layout device
 * id, inner-joins their data on time using a tolerant comparer, and wraps the resulting pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis
{
    
    /// <summary>
    /// Enumerates exactly two samples: front first, then back.
    /// </summary>
    public struct SynchronizedBaseballForceSample : IEnumerable<ForceSampleV2>
    {
        public SynchronizedBaseballForceSample(ForceSampleV2 front, ForceSampleV2 back)
        {
            Front = front ?? throw new ArgumentNullException(nameof(front));
            Back = back ?? throw new ArgumentNullException(nameof(back));
            // The pair's time comes from the front sample; the back sample's time can differ
            // within the join tolerance.
            Time = Front.Time;
        }

        public ForceSampleV2 Front { get; }
        
        public ForceSampleV2 Back { get; }

        public TimeSpan Time { get; }

        public IEnumerator<ForceSampleV2> GetEnumerator()
        {
            yield return Front;
            yield return Back;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Convenient view on sampes as if streaming them syncrhonized, but preloaded in memory
    /// </summary>
    public class SynchronizedForcePlatesView<T>
    {
        public SynchronizedForcePlatesView(IReadOnlyList<T> samples)
        {
            Samples = samples ?? throw new ArgumentNullException(nameof(samples));
        }

        public IReadOnlyList<T> Samples { get; }

        public static SynchronizedForcePlatesView<SynchronizedBaseballForceSample> SynchronizeBaseballForceViews(
            IReadOnlyCollection<IForcePlateView> forcePlates)
        {
            if (forcePlates == null) throw new ArgumentNullException(nameof(forcePlates));
            // Fewer than two plates throws. Extra plates are ignored, and for each id the first
            // matching plate is used.
            if (forcePlates.Count < 2)
                throw new InsufficientForceDetectedException(
                    $"Not enough force plates, found {forcePlates.Count}, but we require {2}.");

            var front =
                forcePlates.FirstOrDefault(v => v.LayoutDeviceId == DeviceLayoutSettingFactory.BaseballFrontForcePlateId);
            if (front == null)
                throw new ArgumentException("No force plate view for baseball layout front plate provided");

            var backPlate =
                forcePlates.FirstOrDefault(v => v.LayoutDeviceId == DeviceLayoutSettingFactory.BaseballBackForcePlateId);
            if (backPlate == null)
                throw new ArgumentException("No force plate view for baseball layout back plate provided");

            var comparer = new ImpreciseComparerTimeSpan(0.1.ms());

            // Enumerable.Join is an inner join. Samples with no partner in the other plate are
            // dropped, and a front sample that matches several back samples yields one pair for
            // each. The output follows the front plate's order.
            var joined = front.Data
                .Join(backPlate.Data, v => v.Time, v => v.Time,
                    (frontSample, backSample) => new SynchronizedBaseballForceSample(frontSample, backSample),
                    comparer)
                .ToList();

            return new SynchronizedForcePlatesView<SynchronizedBaseballForceSample>(joined);
        }

    }
}
