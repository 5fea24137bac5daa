/*
 * Keeps per-station calibration snapshots inside a StationSettings object, in two parallel
 * collections: a legacy list and a V2 list. Save upserts a station into both lists and Remove
 * deletes it from both. Get and GetAll prefer the V2 entry and fall back to the legacy one when a
 * station has no V2 entry. Reads build new StationCalibrationSnapshot objects, while writes change
 * the settings collections in place; this class never writes the settings out itself.
 */
using System.Collections.Immutable;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station
{
	/// <summary>
	/// Settings-file implementation of ICalibrationSnapshotStore.
	/// Wraps the CalibrationSnapshot collection on StationSettings.
	/// </summary>
	public sealed class CalibrationSnapshotStore : ICalibrationSnapshotStore
	{
		private readonly StationSettings _settings;

		public CalibrationSnapshotStore(StationSettings settings)
		{
			ArgumentNullException.ThrowIfNull(settings);
			_settings = settings;
		}

		public StationCalibrationSnapshot? Get(Guid stationId)
		{
			// FirstOrDefault takes the first match, so if a station id appeared twice only the
			// earliest entry would be read.
			var v2 = _settings.CalibrationSnapshotsV2.FirstOrDefault(s => s.StationId == stationId);

			if (v2 is not null)
			{
				return new StationCalibrationSnapshot(
					v2.StationId,
					v2.CalibratedAtUtc,
					v2.DeviceIdentifiers);
			}

			// Reached only when the station has no V2 entry; the legacy list is the fallback.
			var legacy = _settings.CalibrationSnapshots.FirstOrDefault(s => s.StationId == stationId);

			if (legacy is null)
			{
				return null;
			}

			return new StationCalibrationSnapshot(
				legacy.StationId,
				legacy.CalibratedAtUtc,
				legacy.DeviceIdentifiers);
		}

		public void Save(StationCalibrationSnapshot snapshot)
		{
			ArgumentNullException.ThrowIfNull(snapshot);

			// Upsert into V1 for backwards compatibility with older persisted data.
			var legacyExisting = _settings.CalibrationSnapshots.FirstOrDefault(
				s => s.StationId == snapshot.StationId);

			if (legacyExisting is not null)
			{
				legacyExisting.CalibratedAtUtc = snapshot.CalibratedAtUtc;
				// ToList puts the identifiers into a new list, so the stored setting does not
				// share the caller's collection.
				legacyExisting.DeviceIdentifiers = snapshot.DeviceIdentifiers.ToList();
			}
			else
			{
				_settings.CalibrationSnapshots.Add(new CalibrationSnapshotSetting
				{
					StationId = snapshot.StationId,
					CalibratedAtUtc = snapshot.CalibratedAtUtc,
					DeviceIdentifiers = snapshot.DeviceIdentifiers.ToList()
				});
			}

			// Upsert into V2.
			var v2Existing = _settings.CalibrationSnapshotsV2.FirstOrDefault(
				s => s.StationId == snapshot.StationId);

			// The V2 entry is built by the adapter even when one exists. On update only the time
			// and identifiers are copied, because the station id already matches.
			var v2Snapshot = SensorPlatePersistenceAdapter.BuildCalibrationSnapshotV2(snapshot);

			if (v2Existing is not null)
			{
				v2Existing.CalibratedAtUtc = v2Snapshot.CalibratedAtUtc;
				v2Existing.DeviceIdentifiers = v2Snapshot.DeviceIdentifiers;
			}
			else
			{
				_settings.CalibrationSnapshotsV2.Add(v2Snapshot);
			}
		}

		/// <summary>
		/// Entries missing from either list are skipped, so removing an unknown station does
		/// nothing.
		/// </summary>
		public void Remove(Guid stationId)
		{
			var existing = _settings.CalibrationSnapshots.FirstOrDefault(
				s => s.StationId == stationId);

			if (existing is not null)
			{
				_settings.CalibrationSnapshots.Remove(existing);
			}

			// Also remove V2 if present.
			var v2Existing = _settings.CalibrationSnapshotsV2.FirstOrDefault(
				s => s.StationId == stationId);

			if (v2Existing is not null)
			{
				_settings.CalibrationSnapshotsV2.Remove(v2Existing);
			}
		}

		public ImmutableArray<StationCalibrationSnapshot> GetAll()
		{
			// Prefer V2 entries; merge with V1 for stations that predate V2.
			var result = new Dictionary<Guid, StationCalibrationSnapshot>();

			// V1 entries go in first and V2 entries then overwrite the same key. For example,
			// station A in both lists and station B only in V1 yields A from V2 and B from V1.
			foreach (var v1 in _settings.CalibrationSnapshots)
			{
				result[v1.StationId] = new StationCalibrationSnapshot(
					v1.StationId,
					v1.CalibratedAtUtc,
					v1.DeviceIdentifiers);
			}

			foreach (var v2 in _settings.CalibrationSnapshotsV2)
			{
				result[v2.StationId] = new StationCalibrationSnapshot(
					v2.StationId,
					v2.CalibratedAtUtc,
					v2.DeviceIdentifiers);
			}

			// Order follows the dictionary's enumeration and is not sorted by station.
			return [.. result.Values];
		}
	}
}
