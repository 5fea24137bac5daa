/*
 * Pairs the front and back force-plate samples from one instant, picked out of a
 * SynchronizedForceSamples by the layout ids a dual-plate version supplies. The single-sample
 * factory throws when either plate is missing, while the sequence factory lazily skips such
 * samples. Both factories make one pass over the entries, keep the first match for each plate and
 * stop once both are found. The pair enumerates front then back and takes its time from the front
 * sample.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Analysis
{
	public readonly struct SynchronizedDualForceSample : IEnumerable<ForceSample>
	{
		public SynchronizedDualForceSample(ForceSample front, ForceSample back)
		{
			Front = front ?? throw new ArgumentNullException(nameof(front));
			Back = back ?? throw new ArgumentNullException(nameof(back));
			// The back sample's time is not checked, so Time assumes both plates were sampled
			// together.
			Time = Front.Time;
		}

		public ForceSample Front { get; }
		public ForceSample Back { get; }
		public TimeSpan Time { get; }

		/// <summary>
		/// Creates a SynchronizedDualForceSample from a SynchronizedForceSamples instance using the provided force plate version.
		/// </summary>
		public static SynchronizedDualForceSample FromSynchronizedSample(
			SynchronizedForceSamples sample,
			IDualForceSensorPlateVersion sensorPlateVersion)
		{
			Guid backLayoutId = sensorPlateVersion.LayoutBackForcePlateId;
			Guid frontLayoutId = sensorPlateVersion.LayoutFrontForcePlateId;

			ForceSampleWithLayout backSample = default;
			ForceSampleWithLayout frontSample = default;
			bool foundBack = false, foundFront = false;

			for (int i = 0; i < sample.Count; i++)
			{
				ForceSampleWithLayout fs = sample[i];
				// A match is tested as back first. If both ids are equal, the first matching entry
				// becomes back and continue keeps it from also becoming front, so a second entry
				// with that id is needed for front.
				if (!foundBack && fs.LayoutDeviceId == backLayoutId)
				{
					backSample = fs;
					foundBack = true;
					// Stops early once both plates are found; later entries with the same ids are
					// ignored.
					if (foundFront) break;
					continue;
				}
				if (!foundFront && fs.LayoutDeviceId == frontLayoutId)
				{
					frontSample = fs;
					foundFront = true;
					if (foundBack) break;
				}
			}

			// Unlike FromSynchronizedSamples, a missing plate here is an error, and the message
			// reports which side was found.
			if (!foundFront || !foundBack)
			{
				throw new InvalidOperationException($"Force plate not found in sample (front={foundFront}, back={foundBack})");
			}

			return new SynchronizedDualForceSample(frontSample.Force, backSample.Force);
		}

		/// <summary>
		/// Converts an enumerable of SynchronizedForceSamples into an enumerable of SynchronizedDualForceSample.
		/// Skips samples where the required force plates are not present.
		/// </summary>
		public static IEnumerable<SynchronizedDualForceSample> FromSynchronizedSamples(
			IEnumerable<SynchronizedForceSamples> samples,
			IDualForceSensorPlateVersion sensorPlateVersion)
		{
			// The ids are read once, before the deferred loop, so they are only read when
			// enumeration starts.
			Guid backId = sensorPlateVersion.LayoutBackForcePlateId;
			Guid frontId = sensorPlateVersion.LayoutFrontForcePlateId;

			foreach (SynchronizedForceSamples sample in samples)
			{
				ForceSampleWithLayout backSample = default;
				ForceSampleWithLayout frontSample = default;
				bool foundBack = false;
				bool foundFront = false;

				for (int i = 0; i < sample.Count; i++)
				{
					ForceSampleWithLayout fs = sample[i];
					if (!foundBack && fs.LayoutDeviceId == backId)
					{
						backSample = fs;
						foundBack = true;
						if (foundFront) break;
						continue;
					}
					if (!foundFront && fs.LayoutDeviceId == frontId)
					{
						frontSample = fs;
						foundFront = true;
						if (foundBack) break;
					}
				}

				// A sample missing either plate yields nothing, so the output can be shorter than
				// the input.
				if (foundFront && foundBack)
				{
					yield return new SynchronizedDualForceSample(frontSample.Force, backSample.Force);
				}
			}
		}

		/// <summary>
		/// Enumerates the force samples in the pair (front first, then back).
		/// </summary>
		public IEnumerator<ForceSample> GetEnumerator()
		{
			// The order is fixed as front then back; callers that index by position rely on it.
			yield return Front;
			yield return Back;
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
