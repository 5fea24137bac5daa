/*
 * Watches the sensor-plate hardware device list and publishes it as two replayed streams: the raw
 * device collection and a set of detected sensor plates. Device lists are throttled, paired with
 * the latest station count and run through a detection filter chain. The lists are re-sent on each
 * hardware-settings save after the first. When the chain detects no plate version, a
 * repeated-plate pass for that station count is tried, then a relaxed pass. Both streams are
 * connected in the constructor, and their connections are held in a disposable group that Dispose
 * releases.
 */
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Licensing;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EnumerableExtensions = MelraLin.Utils.Extensions.EnumerableExtensions;
using TelnoRen.Model.Interfaces;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using DynamicData;
using System.Reactive.Disposables;

namespace TelnoRen.Model.Hardware;

#nullable enable

public sealed class DetectedSensorPlateDevicesModel
	: IDetectedSensorPlateDevicesModel, IDisposable
{
	bool _isDisposed;
	readonly DisposableGroup _cd = new();

	public DetectedSensorPlateDevicesModel(
		ISensorPlateHardwareDevicesModel sensorPlateHardwareDevicesModel,
		ILicenseService licenseService, ISchedulers schedulers,
		HardwareSettings? hardwareSettings = null, AxioForceSettings? axioForceSettings = null,
		IScheduler? throttleScheduler = null,
		IStationTopologyPort? stationTopology = null)
	{
		ArgumentNullException.ThrowIfNull(sensorPlateHardwareDevicesModel);
		ArgumentNullException.ThrowIfNull(licenseService);

		// StartWith gives subscribers an empty collection before the hardware model emits, and
		// Replay(1) hands late subscribers the latest list.
		var allDevices = sensorPlateHardwareDevicesModel.Devices.Connect().ToCollection().StartWith(new List<IDataDeviceModel>())
			.Replay(1);
		// Connecting here makes the stream hot, so the upstream subscription lives until Dispose.
		_cd.Add(allDevices.Connect());
		SensorPlateDevices = allDevices.CastToNonBlocking();

		var fullFilterChain = new SensorPlateDetectionFilterChain(licenseService, hardwareSettings, axioForceSettings);
		var effectiveThrottleScheduler = throttleScheduler ?? schedulers.Default;

		var allDevicesStream = allDevices.AsObservable();
		if (hardwareSettings is not null)
		{
			// Skip(1) ignores the first saved notification. Each later save pushes the latest
			// device list again, so filtering reruns with the new settings even when the devices
			// did not change.
			allDevicesStream = allDevicesStream.Merge(hardwareSettings.GetSavedObservable().Skip(1).ObserveOn(effectiveThrottleScheduler)
			.WithLatestFrom(allDevices,
				(_, devices) => devices));
		}

		// Get station count - use injected topology or default to 1
		var stationCountObservable = stationTopology?.StationCount
		    ?? Observable.Return(1);
		// StartWith(1) lets CombineLatest emit before the topology reports a count.
		// DistinctUntilChanged stops a repeated count from triggering another detection pass.
		var currentStationCount = stationCountObservable
		    .DistinctUntilChanged()
		    .StartWith(1)
		    .Replay(1)
		    .RefCount();

		// Throttle passes on only the last list after 100 ms with no new list. The empty-array
		// StartWith yields an initial empty result without waiting for that delay.
		var filteredPlates = allDevicesStream
			.Throttle(100.ms(), effectiveThrottleScheduler)
			.StartWith(Array.Empty<IDataDeviceModel>())
			.CombineLatest(currentStationCount,
				(devices, stationCount) => (devices, stationCount))
			.Select(input =>
			{
				var (rawDevices, stationCount) = input;
				var descriptions = rawDevices.Select(DeviceDescription.Create).ToArray();
				var result = fullFilterChain
					.Process(descriptions)
					.Select(v => DeviceDescription.MatchWithDevice(v, rawDevices))
					.WhereNotNull()
					.ToArray();
				// The fallbacks run only when no matched plate has a detected version and at least
				// one device was described. With no devices, the empty result is returned as it
				// is.
				if (!result.Any(m => m.SensorPlateVersionDetected is not null) && descriptions.Length > 0)
				{
				    // Attempt 1: Repeated detection
				    var repeatedResult = TryRepeatedDetection(fullFilterChain, descriptions, rawDevices, stationCount);
				    // A non-empty repeated-plate result wins, and the relaxed pass is then
				    // skipped.
				    if (repeatedResult.Length > 0) return repeatedResult;

				    // Attempt 2: Relaxed candidate collection
				    var relaxedResult = TryRelaxedDetection(fullFilterChain, descriptions, rawDevices);
				    if (relaxedResult.Length > 0) return relaxedResult;
				}
				return result;
			})
			.Replay(1);
		_cd.Add(filteredPlates.Connect());
		FilteredSensorPlateDevices = filteredPlates.CastToNonBlocking<IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices>>();
	}

	/// <summary>
	/// Tries repeated-plate detection for the given station count.
	/// Returns matched devices on success, or empty if no candidate qualifies.
	/// </summary>
	static SensorPlateDeviceWithHardwareDevices[] TryRepeatedDetection(
	    SensorPlateDetectionFilterChain filterChain,
	    IReadOnlyCollection<ISensorPlateDevice> deviceDescriptions,
	    IReadOnlyCollection<IDataDeviceModel> rawDevices,
	    int stationCount)
	{
	    // A null result means no candidate fits this station count. Descriptions that match no raw
	    // device are dropped by WhereNotNull.
	    var repeatedResult = filterChain.TryProcessAsRepeatedSensorPlates(deviceDescriptions, stationCount);
	    if (repeatedResult is null) return [];

	    return repeatedResult
	        .Select(v => DeviceDescription.MatchWithDevice(v, rawDevices))
	        .WhereNotNull()
	        .ToArray();
	}

	/// <summary>
	/// Collects relaxed candidates from the filter chain and picks the one with the
	/// most consumed devices (strongest evidence). Returns empty if no candidates.
	/// </summary>
	static SensorPlateDeviceWithHardwareDevices[] TryRelaxedDetection(
	    SensorPlateDetectionFilterChain filterChain,
	    IReadOnlyCollection<ISensorPlateDevice> deviceDescriptions,
	    IReadOnlyCollection<IDataDeviceModel> rawDevices)
	{
	    var relaxedCandidates = filterChain.CollectRelaxedCandidates(deviceDescriptions);
	    if (relaxedCandidates.Count == 0) return [];

	    // OrderByDescending is a stable sort, so ties keep chain order. For consumed counts 2, 3,
	    // 3, the first candidate with 3 is picked.
	    var best = relaxedCandidates
	        .OrderByDescending(c => c.ConsumedDeviceCount)
	        .First();

	    // Build a SensorPlateDeviceWithHardwareDevices for the relaxed candidate's version
	    // from all described pressure pads and force plates
	    Log.Collect.Debug($"Relaxed detection matched {best.Version.Name} (consumed {best.ConsumedDeviceCount} devices)");

	    // Create a minimal multiplate-style device from the device descriptions
	    var multiPlate = new SensorPlateDeviceMultiPlate(
	        best.Version,
	        (SensorPlateDevicePressurePad[])[.. deviceDescriptions.OfType<SensorPlateDevicePressurePad>()],
	        [.. deviceDescriptions.OfType<SensorPlateDeviceForcePlate>()]
	    );

	    // The relaxed plate is paired with every raw device, not just the ones the candidate
	    // consumed.
	    var deviceWithHardware = new SensorPlateDeviceWithHardwareDevices(
	        multiPlate,
	        best.Version,
	        (IDataDeviceModel[])[.. rawDevices]);

	    return [deviceWithHardware];
	}

	public INonBlockingObservable<IReadOnlyCollection<IDataDeviceModel>> SensorPlateDevices { get; }

	public INonBlockingObservable<IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices>> FilteredSensorPlateDevices { get; }

	public void Dispose()
	{
		// Later calls do nothing. The flag is set in finally, so a throw from the group still
		// marks the model disposed and disposal is not retried.
		if (_isDisposed)
			return;

		try { _cd.Dispose(); }
		finally { _isDisposed = true; }
	}
}
