using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Analysis.PersonWeight;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Hardware;
using TelnoRen.Utilities;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToMass;
using ObservableExtensions = TelnoRen.Utilities.ObservableExtensions;

namespace TelnoRen.Model.Capture.BusinessLogic;

public static class ForcePlateBusinessLogic
{
	/// <summary>
	/// Detects which, if any, single force plate has been loaded with at least a specified amount of
	/// weight for at least a specified amount of time, assuming only one force plate will be loaded
	/// with weight at a time.
	/// </summary>
	/// <param name="devices"></param>
	/// <param name="fpVersion"></param>
	/// <param name="massRequirement"></param>
	/// <param name="timeRequirement"></param>
	/// <param name="scheduler"></param>
	public static IObservable<(IForcePlateDevice Device, Mass Load)> DetectMassLoadOnPlates(
		this ICollection<IForcePlateDevice> devices,
		IForcePlateVersion                  fpVersion,
		Mass                                massRequirement,
		TimeSpan                            timeRequirement,
		IScheduler?                         scheduler = null)
	{
		// The list is copied once here, so later changes to the caller's collection do not alter
		// which devices are watched by this observable.
		return DetectLoneLoadedDevice(devices.ToList(),
		                              device => CreateMassObservable(device, fpVersion),
		                              device => device.Identifier.ToStringId(),
		                              massRequirement,
		                              timeRequirement,
		                              scheduler);
	}

	/// <summary>
	/// The generic core of step-on detection: scans many devices and reports the one loaded
	/// unambiguously. A device only counts when every sample of its latest window meets the
	/// requirement -- but if another device also carries at least the requirement, neither counts,
	/// because the load may have moved onto a different device and reporting either would clear the
	/// other's reading. The reported load is the average load of the recording window.
	/// </summary>
	/// <typeparam name="TDevice">The kind of device being observed (force plate or pressure pad).</typeparam>
	/// <param name="devices">The devices to detect load on.</param>
	/// <param name="createMassObservable">Produces the mass-only weight stream for a device.</param>
	/// <param name="describe">A short, unique description of a device for diagnostic logging.</param>
	/// <param name="massRequirement">The load a single device must reach to count as stepped onto.</param>
	/// <param name="timeRequirement">How long the load must be sustained within the recording window.</param>
	/// <param name="scheduler">The scheduler used to time the recording window.</param>
	internal static IObservable<(TDevice Device, Mass Load)> DetectLoneLoadedDevice<TDevice>(
		IReadOnlyList<TDevice>       devices,
		Func<TDevice, IObservable<Mass>> createMassObservable,
		Func<TDevice, string>        describe,
		Mass                         massRequirement,
		TimeSpan                     timeRequirement,
		IScheduler?                  scheduler)
		where TDevice : class
	{
		// Defer gives each subscriber its own windows and its own hold-back log state.
		return Observable.Defer(() =>
		{
			// Held fresh per subscription so a genuinely new held-back situation is logged once
			// rather than on every incoming weight sample.
			string? lastHeldBack = null;

			// Each device gets its own sliding window; the tuple keeps both the sustained average
			// and the peak so the guard below can see a second device that is loaded even though
			// not every one of its samples qualifies.
			return devices.Select(device => createMassObservable(device).SlidingTimeWindow2(timeRequirement, scheduler)
			                                                             .Select(window => (Device: device,
			                                                                                Load: SustainedMass(window, massRequirement),
			                                                                                Peak: PeakMass(window))))
			              .ToList()
			              .CombineLatest()
			              .Select(loads =>
			              {
				              // The first qualifying device in list order wins; with no qualifying
				              // device the state resets so a later hold-back is logged again.
				              var loaded = loads.FirstOrDefault(l => l.Load.HasValue);
				              if (loaded.Device == null)
				              {
					              lastHeldBack = null;
					              // A default tuple has a null device and is dropped by
					              // WhereNotDefault, so nothing is emitted while no device
					              // qualifies.
					              return default((TDevice Device, Mass Load));
				              }

				              // A device only counts if no other device also carries the requirement.
				              // When two plates both read the load, the stepper may have stepped from
				              // one onto the other; reporting either would clear the other and hand
				              // its load to the empty one -- the instability this guard exists to stop.
				              var secondary = loads.FirstOrDefault(l => l.Device != loaded.Device && l.Peak >= massRequirement);
				              // The secondary check uses the peak, not the sustained value, so a
				              // single sample at or above the requirement on another device is
				              // enough to hold the report back.
				              if (secondary.Device == null)
				              {
					              return (loaded.Device, loaded.Load.Value);
				              }

				              // Another device also carries the requirement, so neither is reported.
				              // Say so, but only when the situation changes -- this runs on every
				              // incoming weight sample and must not flood the log.
				              var heldBack = describe(loaded.Device) + "|" + describe(secondary.Device);
				              // The key is ordered primary then secondary, so the same pair seen
				              // in swapped roles logs again.
				              if (heldBack != lastHeldBack)
				              {
					              lastHeldBack = heldBack;
					              Log.Model.Info($"Step-on detection is holding back '{describe(loaded.Device)}' " +
					                             $"({loaded.Load!.Value.Kilograms:0.0} kg) because '{describe(secondary.Device)}' " +
					                             $"also reads {secondary.Peak.Kilograms:0.0} kg; waiting until only one device carries the load");
				              }

				              // Held-back results are suppressed by WhereNotDefault rather than
				              // reported as an empty device.
				              return default((TDevice Device, Mass Load));
			              })
			              .WhereNotDefault();
		});
	}

	/// <summary>
	/// Reports whether a single device has been loaded with at least the specified amount of weight
	/// for at least the specified amount of time, and if so the average load of that window.
	/// </summary>
	/// <param name="device"></param>
	/// <param name="fpVersion"></param>
	/// <param name="massRequirement"></param>
	/// <param name="timeRequirement"></param>
	/// <param name="scheduler"></param>
	public static IObservable<Mass?> DetectMassOnPlate(
		this IForcePlateDevice device,
		IForcePlateVersion     fpVersion,
		Mass                   massRequirement,
		TimeSpan               timeRequirement,
		IScheduler?            scheduler = null)
	{
		return DetectMassOnPlate(CreateMassObservable(device, fpVersion), massRequirement, timeRequirement, scheduler);
	}

	/// <summary>
	/// Reports the average load of an observable of mass samples using a sliding time
	/// window, if and only if every sample within the window meets the minimum requirement. Null otherwise.
	/// </summary>
	/// <param name="massObs"></param>
	/// <param name="massRequirement"></param>
	/// <param name="timeRequirement"></param>
	/// <param name="scheduler"></param>
	public static IObservable<Mass?> DetectMassOnPlate(this IObservable<Mass> massObs, Mass massRequirement, TimeSpan timeRequirement, IScheduler? scheduler = null)
	{
		return massObs.SlidingTimeWindow2(timeRequirement, scheduler)
		              .Select(window => SustainedMass(window, massRequirement));
	}

	/// <summary>
	/// Returns the window average only when every sample meets the requirement, otherwise null.
	/// </summary>
	private static Mass? SustainedMass(IReadOnlyList<Timestamped<Mass>> window, Mass massRequirement)
	{
		// An empty window passes All and would then make Average throw, so windows are assumed to
		// hold at least one sample. For example, samples of 70, 72 and 71 kg against a 60 kg
		// requirement give 71 kg; one sample at 59 kg gives null.
		if (!window.All(x => x.Value >= massRequirement))
		{
			return null;
		}

		return window.Average(x => x.Value.Kilograms).Kilograms();
	}

	private static Mass PeakMass(IReadOnlyList<Timestamped<Mass>> window)
	{
		// Max throws on an empty window, with the same assumption as above.
		return window.Max(x => x.Value);
	}

	/// <summary>
	/// Creates an Observable for retrieving <see cref="Mass" /> data from the specified <see cref="IForcePlateDevice" />
	/// </summary>
	/// <param name="device"></param>
	/// <param name="fpVersion"></param>
	public static IObservable<Mass> CreateMassObservable(this IForcePlateDevice device, IForcePlateVersion fpVersion)
	{
		return Observable.Create<Mass>(observer =>
		{
			// A fresh five-second buffer is made per subscription, so each subscriber claims the
			// device separately.
			var buffer = new ForcePlateDataRingBuffer(5.s(), new(), fpVersion);

			// Subscribed before yielding starts so no sample written into the buffer is missed.
			var sub1 = buffer.CreateMassObservable()
			               .Subscribe(observer);

			// Non-blocking: if a capture takes over the device, this surfaces as an error
			// via the callback below.
			var sub2 = device.TryStartYielding(buffer, () =>
			{
				observer.OnError(new OperationCanceledException($"Reading mass from force plate '{device.Identifier}' stopped because a capture started."));
			});

			if (sub2 is null)
			{
				// Device is already claimed by something else; clean up and surface a clear error.
				sub1.Dispose();
				observer.OnError(new InvalidOperationException($"Force plate '{device.Identifier}' is in use, so its mass cannot be read.").AddData(device.Identifier.ToString()));
				// The error has already been sent, so there is nothing left to dispose.
				return Disposable.Empty;
			}

			return new DisposableGroup(sub1, sub2);
		});
	}

	/// <summary>
	/// Creates an Observable for converting the samples of the specified buffer to <see cref="Mass" /> samples.
	/// </summary>
	/// <param name="buffer"></param>
	public static IObservable<Mass> CreateMassObservable(this ForcePlateDataRingBuffer buffer)
	{
		return Observable.Create<Mass>(observer =>
		{
			// Person-weight analysis owns the subscription to the buffer and is disposed with the
			// group.
			var lpw = new LiveAnalysisPersonWeightFromForceDataBuffer(new[] { buffer });

			var group = new DisposableGroup(lpw,
			                                lpw.CurrentPersonWeight.Subscribe(observer));

			return group;
		});
	}
}
