/*
 * Re-times version-0 force plate recordings in a take so that their force peak lines up with a
 * reference time. Each force data entry is converted to force samples using the sensor plate's
 * force plate description. The person's weight, taken from a standing-still interval, is
 * subtracted from the samples. The first peak above half the maximum within ±10 s of the Impact
 * bookmark (or 3 s without one) is then found. The gap between that peak and the reference is
 * subtracted from every frame time, and the entry is replaced in the take's list.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Utils;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Wrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;

namespace TelnoRen.Model.Analysis.TakePreprocessors;

public sealed class LegacySyncOfForcePlateDataV0 : ITakePreprocessor
{
	public void Process(ITakeWithData take)
	{
		SyncForcePlateData(take);
	}

	private void SyncForcePlateData(ITakeWithData take)
	{
		ArgumentNullException.ThrowIfNull(take, nameof(take));

		// A missing DataFromFiles is an error, whereas an empty force list or an unrecognised
		// sensor plate version only leaves the take unchanged.
		if (take.DataFromFiles == null)
		{
			throw new ArgumentNullException(nameof(take.DataFromFiles));
		}

		if (take.DataFromFiles.ForceDataList.Count == 0)
		{
			return;
		}

		var sensorPlateVersion = SensorPlateVersions.TryGetFromVersionNumber(take.Entity.Data.SensorPlate?.Version);
		if (sensorPlateVersion == null)
		{
			return;
		}

		var bookmarks = take.Entity.GetBookmarks();
		try
		{
			// An index loop is used because entries are replaced in place; entries for which
			// ProcessForceData returns null keep their original data.
			for (var i= 0; i < take.DataFromFiles.ForceDataList.Count;i++) 
			{
				var forceData = take.DataFromFiles.ForceDataList[i];
				var syncedForceData = ProcessForceData(forceData, sensorPlateVersion, bookmarks);
				if (syncedForceData != null)
				{
					take.DataFromFiles.ForceDataList[i] = syncedForceData;
				}
			}
		}
		catch (Exception e)
		{
			// An exception partway through leaves earlier entries already replaced and later ones
			// unsynced; it is logged and not rethrown.
			Log.Model.Error(e, "There was an error synchronizing the force plate data. This will probably cause the force plate data to be out of sync with the video picture.\n");
		}
	}

	private static ForceDataWithId? ProcessForceData(ForceDataWithId forceData, ISensorPlateVersion sensorPlateVersion, BookmarkList bookmarks)
	{
		// Null, empty or non-V0 data yields null, which the caller treats as "keep the original
		// entry".
		if (forceData == null || forceData.Data.Count == 0)
		{
			return null;
		}

		if (forceData.Data.Version != ForcePlateDataVersion.V0)
		{
			return null;
		}

		var data = ForcePlateHelper.GetForceSamples(forceData.Data.GetFrames(), sensorPlateVersion.ForcePlate);
		var time = bookmarks.TryGetBookmarkFromTypeID(GolfSwing3PointsPreset.Impact.TypeID)?.Time;
		var referenceTime = time ?? TimeSpan.FromSeconds(3);
		var syncErrorMs = GetSyncError(data, referenceTime);
		// The error is negated. For example, a peak at 3120 ms against a 3000 ms reference gives
		// +120 ms, so every frame is moved by -120 ms, which puts the peak at 3000 ms.
		var syncedData = ShiftTimeSpans(forceData.Data, -syncErrorMs).ToList();
		Log.Model.Debug($"Synced old force plate data (v0) by subtracting timestamps by [{(int)syncErrorMs.TotalMilliseconds}] ms.");
		return new ForceDataWithId(new ForceData(forceData.Data.Version,
			forceData.Data.ForcePlateType,
			forceData.Data.RotationCcw,
			syncedData),
			forceData.DeviceId,
			forceData.LayoutId);
	}

	private static Mass GetPersonWeight(IReadOnlyList<ForceSample> data)
	{
		// Weight is the average over the interval judged as standing still; below the minimum it
		// becomes 0 kg, so no baseline is subtracted.
		var intervalStandingStill = PersonWeightHelper.GetIntervalOfPersonStandingStill(data);

		var weightRaw = PersonWeightHelper.GetAverageWeight(data.Where(f => f.Time >= intervalStandingStill.Start && f.Time <= intervalStandingStill.End)
			.ToList());

		if (weightRaw < PersonWeightConstants.MinimumPersonWeight)
		{
			Log.Model.Debug($"Maximum measured weight of {weightRaw} was not considered to be a human standing on the force plate.");
			return Mass.FromKilograms(0);
		}
		return weightRaw;
	}

	private static TimeSpan GetSyncError(IReadOnlyList<ForceSample> forceSamples, TimeSpan referenceTime)
	{
		ArgumentNullException.ThrowIfNull(forceSamples, nameof(forceSamples));
		if (forceSamples.Count == 0)
		{
			return TimeSpan.Zero;
		}

		var maxWeight = GetPersonWeight(forceSamples);

		// The ±10 s window around the reference limits where peaks may be accepted as the sync
		// point.
		var intervalPre = referenceTime - TimeSpan.FromMilliseconds(10000);
		var intervalPost = referenceTime + TimeSpan.FromMilliseconds(10000);

		var forceClean = forceSamples
			.Select(f => new TimeSample<double>(f.Time, f.Fz.KilogramsForce - maxWeight.Kilograms)).ToList();
		var info = AnalysisHelper.CalculateAnalysisData(forceClean);

		var maxValue = info.MaxBy(x=>x.Element);
		if (maxValue == null)
		{
			Log.Model.Warn("No max value was found in force plate data, can't identify sync error.");
			return TimeSpan.Zero;
		}
		// The threshold is half the largest analysed value; for example, a maximum of 80 gives 40.
		var threshold = 0.5 * maxValue.Element;
		var tops = Numerics.FindTops(info, threshold, intervalPre, intervalPost);
		if (tops == null || tops.Count == 0)
		{
			Log.Model.Warn("No sync peak was found in force plate data, can't identify sync error.");
			return TimeSpan.Zero;
		}

		if (tops.Count > 1)
		{
			Log.Model.Warn($"Found [{tops.Count}] peaks valid as sync points. Choosing the first one.");
		}
		else
		{
			Log.Model.Debug("Found only one valid peak as sync point, should be reliable.");
		}

		var peakTime = tops[0].Time;
		var max = TimeSpan.FromMilliseconds(10000);
		var peakError = peakTime - referenceTime;

		// A peak more than 10 s from the reference is rejected, and zero is returned so that no
		// shift is applied.
		if (peakError < -max || peakError > max)
		{
			Log.Model.Warn("Sync error [" + peakError.TotalMilliseconds.ToString("#0") + "ms]was greater than [" + max.TotalMilliseconds.ToString("#0") + "ms]! Force plate data will not be in sync with the video picture.");
			return TimeSpan.Zero;
		}

		return peakError;
	}

	private static IEnumerable<RawForceSample> ShiftTimeSpans(ForceData fpData, TimeSpan timeToShift)
	{
		// A zero shift returns the frames unchanged as a list; otherwise frames are lazily
		// re-timed with WithTime, and the caller's ToList materialises them.
		if (timeToShift == TimeSpan.Zero)
		{
			return fpData.GetFrames().ToList();
		}
		return fpData.GetFrames().Select(f => f.WithTime(f.Time + timeToShift));
	}
}
