/*
 * Turns a stream of stance samples into two replayed streams. CurrentStance repeats every sample.
 * CurrentPhaseStance passes only valid stances that are the first valid one, have moved, or
 * closely follow the previous valid one in time. Both streams start with an empty value and are
 * connected in the constructor, holding their latest value for late subscribers until Dispose
 * disconnects them. FilterPhaseStance makes the decision using the distance rule in
 * IsNewStanceMovedSignificantly and the time rule in IsPrevValidStanceExpired.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using UnitsNet;

namespace TelnoRen.Model.Hardware.PressurePad
{
    public sealed class StanceAnalyzerLive : IStanceAnalyserLive
    {
        /// <summary>
        /// Shared by every instance. A foot centre must move at least 1.5 cm between consecutive
        /// valid samples to count as moved.
        /// </summary>
        public static Length MinimumDistanceToUpdateStance = Length.FromCentimeters(1.5);

        /// <summary>
        /// Largest gap between consecutive valid samples for which an unmoved stance is still
        /// published.
        /// </summary>
        public static readonly TimeSpan StanceHistoryTimeout = TimeSpan.FromMilliseconds(500);

        private readonly DisposableGroup _cd = new();
        private bool _isDisposed;

        public StanceAnalyzerLive(ICurrentStanceAnalysisLive currentStanceAnalysisLive)
            : this(currentStanceAnalysisLive.CurrentStance)
        {
        }

        public StanceAnalyzerLive(IObservable<Optional<IStanceSample>> stanceSample)
        {
            // The empty start value plus Replay(1) gives every subscriber a value at once, even
            // before the source emits.
            IConnectableObservable<Optional<IStanceSample>> stance =
                stanceSample
                    .StartWith(Optional.None<IStanceSample>())
                    .Replay(1);

            _cd.Add(stance.Connect());
            CurrentStance = stance;

            IConnectableObservable<Optional<IStanceSample>> phaseStance =
                CurrentStance
                    .Where(v => v.HasValue && v.Value.IsValid)
                    .WhereHasValue()
                    .PairWithPrevious()
                    .Select(v => FilterPhaseStance(v.previous, v.current))
                    .StartWith(Optional.None<IStanceSample>())
                    .Replay(1);
            _cd.Add(phaseStance.Connect());
            CurrentPhaseStance = phaseStance;
        }

        #region IStanceAnalyserLive Members

        public IObservable<Optional<IStanceSample>> CurrentPhaseStance { get; }
        public IObservable<Optional<IStanceSample>> CurrentStance { get; }
        #endregion

        #region IDisposable Members

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged
        ///     resources.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _cd.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
        #endregion
        /// <summary>
        /// Apply rules to see if a phase should be generated.  The basic rules are:
        /// - Foot positions have moved more than MinimumDistanceToUpdateStance
        /// - The set of detected feet has changed
        /// </summary>
        private static bool IsNewStanceMovedSignificantly(Length2d? currentLeftFootCenter, Length2d? currentRightFootCenter,
            Length2d? newLeftFootCenter, Length2d? newRightFootCenter)
        {
            // A foot appearing or disappearing counts as significant regardless of distance.
            if (currentRightFootCenter.HasValue != newRightFootCenter.HasValue ||
                currentLeftFootCenter.HasValue != newLeftFootCenter.HasValue)
                return true;

            // Nullable subtraction yields null when either centre is missing, so with both feet
            // absent in both samples nothing counts as moved.
            var leftFootCenterZerroPos = newLeftFootCenter - currentLeftFootCenter;
            var rightFootCenterZerroPos = newRightFootCenter - currentRightFootCenter;

            if (leftFootCenterZerroPos == null && rightFootCenterZerroPos == null)
                return false;

            // For example, if the left foot moved 1.2 cm and the right 2 cm, this returns true
            // because the right foot reaches 1.5 cm.
            return
                (leftFootCenterZerroPos.HasValue &&
                leftFootCenterZerroPos.Value.Length >= MinimumDistanceToUpdateStance) ||
                (rightFootCenterZerroPos.HasValue &&
                rightFootCenterZerroPos.Value.Length >= MinimumDistanceToUpdateStance);
        }

        /// <summary>
        /// Apply rules to see if a stance should be considered phase, generating a stance
        /// </summary>
        private static bool IsNewValidStanceMovedSignificantly(IStanceSample newStance, IStanceSample currentValidStance)
        {
            ArgumentNullException.ThrowIfNull(newStance);
            ArgumentNullException.ThrowIfNull(currentValidStance);

            if (!newStance.IsValid)
                throw new ArgumentException("Value should be valid.", nameof(newStance));

            if (!currentValidStance.IsValid)
                throw new ArgumentException("Value should be valid.", nameof(currentValidStance));

            return IsNewStanceMovedSignificantly(currentValidStance.LeftFootCenter, currentValidStance.RightFootCenter,
                newStance.LeftFootCenter, newStance.RightFootCenter);
        }

        private Optional<IStanceSample> FilterPhaseStance(IStanceSample? oldSampleAndStance, IStanceSample? newSampleAndStance)
        {

            // A new stance is published if it is the first valid one or it moved significantly.
            // Otherwise it is published if it came within 500 ms of the previous valid sample.
            // After a longer gap, an empty value is returned.
            var newStanceValid = !newSampleAndStance.IsDefault() && newSampleAndStance!.IsValid;
            var newStanceMovedSignificantly = newStanceValid && !oldSampleAndStance.IsDefault() && IsNewValidStanceMovedSignificantly(newSampleAndStance!, oldSampleAndStance!);

            //show first valid stance
            if ((newStanceValid && oldSampleAndStance.IsDefault()) ||
                //show valid stance that moved significantly
                newStanceMovedSignificantly)
                return Optional<IStanceSample>.Create(newSampleAndStance!);
            else if (!oldSampleAndStance.IsDefault() &&
                // show stances while the previous one is recent
                !IsPrevValidStanceExpired(oldSampleAndStance!.Time, newSampleAndStance!.Time))
                return Optional<IStanceSample>.Create(newSampleAndStance);
            else
                return default;
        }

        private bool IsPrevValidStanceExpired(TimeSpan oldStanceTime, TimeSpan newStanceTime)
        {
            // The comparison is strict, so a gap of exactly 500 ms still counts as recent.
            return (newStanceTime - oldStanceTime) > StanceHistoryTimeout;
        }
    }
}
