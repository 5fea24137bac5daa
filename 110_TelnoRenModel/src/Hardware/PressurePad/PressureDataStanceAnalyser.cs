/*
 * Turns each filtered pressure sample into a stance snapshot and publishes two replayed streams:
 * the latest stance, and a base stance built from consecutive valid stances. The base stance takes
 * a new stance when it is the first one or a foot moves at least MinimumDistanceToUpdateStance.
 * Otherwise it holds the earlier stance until StanceHistoryTimeout passes, then clears to a
 * default value. Both pipelines are connected in the constructor, and those connections stay in
 * _cd until Dispose.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core.PressurePad.Versions;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;

using UnitsNet;
using MelraLin.Utils.Extensions;
using MelraLin.Collect;
using TelnoRen.Model.Analysis.Stance;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Rx;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace TelnoRen.Model.Hardware.PressurePad {
	public class PressureDataStanceAnalyser : IPressureDataStanceAnalyser, IDisposable {

		/// <summary>
		/// A held base stance is dropped when the next stance's time is more than this after it;
		/// e.g. 0.2 s then 0.8 s differ by 600 ms, so it expires.
		/// </summary>
		public readonly TimeSpan StanceHistoryTimeout = TimeSpan.FromMilliseconds(500.0D);

		/// <summary>
		/// Static and settable, so a change affects every instance at once.
		/// </summary>
		public static Length MinimumDistanceToUpdateStance = Length.FromCentimeters(1.5D);

		/// <summary>
		/// Holds both Replay connections; disposing it unhooks from ProcessedData.
		/// </summary>
		private readonly CompositeDisposable _cd = new CompositeDisposable();
		private bool _isDisposed;

		public PressureDataStanceAnalyser(PressurePadVersion pressurePadVersion, PressureDataBufferFiltered filteredPressureData) {
			if (pressurePadVersion == null) {
				throw new ArgumentNullException(nameof(pressurePadVersion));
			}

			if (filteredPressureData == null) {
				throw new ArgumentNullException(nameof(filteredPressureData));
			}

			// Using Replay() so we can connect and disconnect the subscription to the source without
			// affecting the consumers of this data.
			var currentStance = Observable.FromEvent<PressureSample>(e => filteredPressureData.ProcessedData += e, e => filteredPressureData.ProcessedData -= e)
				.Select(processedSample => AccumulatedFootPrintMaker.Create(
					processedSample,
					pressurePadVersion,
					pressurePadVersion.GetCellBounds()))
				.StartWith(new PressureSampleWithStanceInfo())
				.Replay(1);

			// Connecting here subscribes to ProcessedData at once, so the latest stance is kept
			// even before any consumer subscribes.
			_cd.Add(currentStance.Connect());

			CurrentStance = currentStance.CastToNonBlocking();

			// The default seed and invalid stances are filtered out before pairing, so each new
			// stance reaching FilterBaseStance is a valid one.
			var currentBaseStance = currentStance
				.Where(v => !v.IsDefault() && v.Stance.IsValid)
				.PairWithPrevious()
				.Select(v => FilterBaseStance(v.Item1, v.Item2))
				.StartWith(new PressureSampleWithStanceInfo())
				.Replay(1);

			_cd.Add(currentBaseStance.Connect());

			CurrentBaseStance = currentBaseStance.CastToNonBlocking();

		}

		public INonBlockingObservable<PressureSampleWithStanceInfo> CurrentBaseStance { get; }

		public INonBlockingObservable<PressureSampleWithStanceInfo> CurrentStance { get; }

		/// <summary>
		/// Safe to call twice; the flag is set in finally, so it is still marked disposed if
		/// _cd.Dispose throws.
		/// </summary>
		public void Dispose() {
			if (_isDisposed)
				return;

			try {
				_cd.Dispose();
			} finally {
				_isDisposed = true;
			}
		}

		/// <summary>
		/// A returned default value means there is currently no base stance.
		/// </summary>
		private PressureSampleWithStanceInfo FilterBaseStance(
			PressureSampleWithStanceInfo oldSampleAndStance,
			PressureSampleWithStanceInfo newSampleAndStance) {

			bool isNewStanceValid = !newSampleAndStance.Stance.IsDefault() && newSampleAndStance.Stance.IsValid;

			bool hasStanceMovedSignificantly = isNewStanceValid &&
				!oldSampleAndStance.IsDefault() &&
				IsNewValidStanceMovedSignificantly(newSampleAndStance.Stance, oldSampleAndStance.Stance);

			// NOTE: if this is the first valid stance we see, or if there's movement from the current stance, we need to emit it
			if ((isNewStanceValid && oldSampleAndStance.IsDefault()) ||
				hasStanceMovedSignificantly) {
				return newSampleAndStance;
			}

			// Reached only when there was no significant move; e.g. old at 1.0 s and new at 1.3 s
			// keeps old, while new at 1.6 s gives a default.
			bool isOldStanceExpired = oldSampleAndStance.IsDefault() ||
				IsPrevValidStanceExpired(oldSampleAndStance.Stance.Time, newSampleAndStance.Stance.Time);

			//
			// NOTE: the PressureSampleWithStanceInfo is a struct and cannot be null.  Below needs to be explicit to
			//       allow for .IsDefault() checks later.
			//
			return !isOldStanceExpired
				? oldSampleAndStance
				: new PressureSampleWithStanceInfo();
		}

		/// <summary>
		/// Throws rather than compare if either stance is null or invalid.
		/// </summary>
		private static bool IsNewValidStanceMovedSignificantly(
			StanceInfoPressure newStance,
			StanceInfoPressure currentValidStance) {

			if (newStance == null) {
				throw new ArgumentNullException(nameof(newStance));
			}

			if (currentValidStance == null) {
				throw new ArgumentNullException(nameof(currentValidStance));
			}

			if (!newStance.IsValid) {
				throw new ArgumentException("Value should be valid.", nameof(newStance));
			}

			if (!currentValidStance.IsValid) {
				throw new ArgumentException("Value should be valid.", nameof(currentValidStance));
			}

			return IsNewStanceMovedSignificantly(
				currentValidStance.LeftFoot.Analysis,
				currentValidStance.RightFoot.Analysis,
				newStance.LeftFoot.Analysis,
				newStance.RightFoot.Analysis);
		}

		private static bool IsNewStanceMovedSignificantly(
			FootprintAnalysis currentLeftFootAnalysis,
			FootprintAnalysis currentRightFootAnalysis,
			FootprintAnalysis newLeftFootAnalysis,
			FootprintAnalysis newRightFootAnalysis) {

			var leftFootVector = (newLeftFootAnalysis.Center - currentLeftFootAnalysis.Center);
			var rightFootVector = (newRightFootAnalysis.Center - currentRightFootAnalysis.Center);

			// Either foot alone is enough, and exactly 1.5 cm counts; e.g. the left center moving
			// 2 cm while the right stays put returns true.
			return leftFootVector.Length >= MinimumDistanceToUpdateStance ||
				rightFootVector.Length >= MinimumDistanceToUpdateStance;
		}

		private bool IsPrevValidStanceExpired(TimeSpan oldStanceTime, TimeSpan newStanceTime) {
			return ((newStanceTime - oldStanceTime) > StanceHistoryTimeout);
		}
	}
}
