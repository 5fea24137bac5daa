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
using TelnoRen.Model.Analysis.Pressure;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Hardware;
using TelnoRen.Utilities;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using UnitsNet;

// ReSharper disable once CheckNamespace
namespace TelnoRen.Model.Capture.BusinessLogic;

public static class PressurePadBusinessLogic
{
	/// <summary>
	/// Detects which, if any, single pressure pad has been loaded with at least a specified amount of
	/// weight for at least a specified amount of time, assuming only one pressure pad will be loaded
	/// with weight at a time.
	///
	/// This is the pressure-pad counterpart of
	/// <see cref="ForcePlateBusinessLogic.DetectMassLoadOnPlates(ICollection{IForcePlateDevice},IForcePlateVersion,Mass,TimeSpan,IScheduler?)" />.
	/// </summary>
	/// <param name="devices"></param>
	/// <param name="ppVersion"></param>
	/// <param name="massRequirement"></param>
	/// <param name="timeRequirement"></param>
	/// <param name="scheduler"></param>
	public static IObservable<(IPressurePadDevice Device, Mass Load)> DetectMassLoadOnPads(
		this ICollection<IPressurePadDevice> devices,
		IPressurePadVersion                  ppVersion,
		Mass                                 massRequirement,
		TimeSpan                             timeRequirement,
		IScheduler?                          scheduler = null)
	{
		return ForcePlateBusinessLogic.DetectLoneLoadedDevice(devices.ToList(),
		                                                      device => CreateMassObservable(device, ppVersion),
		                                                      device => device.Identifier.ToStringId(),
		                                                      massRequirement,
		                                                      timeRequirement,
		                                                      scheduler);
	}

	/// <summary>
	/// Reports whether a single pressure pad has been loaded with at least the specified amount of
	/// weight for at least the specified amount of time, and if so the average load of that
	/// window.
	///
	/// This is the pressure-pad counterpart of
	/// <see cref="ForcePlateBusinessLogic.DetectMassOnPlate(IForcePlateDevice,IForcePlateVersion,Mass,TimeSpan,IScheduler?)" />.
	/// </summary>
	/// <param name="device"></param>
	/// <param name="ppVersion"></param>
	/// <param name="massRequirement"></param>
	/// <param name="timeRequirement"></param>
	/// <param name="scheduler"></param>
	public static IObservable<Mass?> DetectMassOnPad(
		this IPressurePadDevice device,
		IPressurePadVersion     ppVersion,
		Mass                    massRequirement,
		TimeSpan                timeRequirement,
		IScheduler?             scheduler = null)
	{
		// Reuses the force-plate windowing so pads and plates apply the same sustained-load rule.
		return CreateMassObservable(device, ppVersion).DetectMassOnPlate(massRequirement, timeRequirement, scheduler);
	}

	/// <summary>
	/// Creates an Observable for retrieving <see cref="Mass" /> data from the specified <see cref="IPressurePadDevice" />.
	///
	/// This is the pressure-pad counterpart of
	/// <see cref="ForcePlateBusinessLogic.CreateMassObservable(IForcePlateDevice,IForcePlateVersion)" />.
	/// </summary>
	/// <param name="device"></param>
	/// <param name="ppVersion"></param>
	public static IObservable<Mass> CreateMassObservable(this IPressurePadDevice device, IPressurePadVersion ppVersion)
	{
		// The layout is built once per call and shared by every subscription, which supplies the
		// cell spacing for the conversion below.
		var layout = PressurePadLayoutFactory.Create(ppVersion);

		return Observable.Create<Mass>(observer =>
		{
			// Each subscription gets its own five-second buffer and so its own claim on the
			// device.
			var buffer = new PressureDataRingBuffer(layout, 5.s(), null);

			// The buffer stores raw pressure samples, so each is converted to force (and then to a
			// mass weighted to standard gravity) as it arrives.
			var sub1 = Observable.FromEvent<PressureSample>(h => buffer.LastDataSample += h,
			                                               h => buffer.LastDataSample -= h)
			                    .Select(sample => VerticalForceByPressureHelper.ToForceSample(sample, layout.CellSpacing).Data
			                                      / Acceleration.FromStandardGravity(1))
			                    .Subscribe(observer);

			var sub2 = device.TryStartYielding(buffer, () =>
			{
				observer.OnError(new OperationCanceledException($"Reading mass from pressure pad '{device.Identifier}' stopped because a capture started."));
			});

			// Null means the device was already claimed, and the event subscription is undone
			// before the error is raised.
			if (sub2 is null)
			{
				// Device is already claimed by something else; clean up and surface a clear error.
				sub1.Dispose();
				observer.OnError(new InvalidOperationException($"Pressure pad '{device.Identifier}' is in use, so its mass cannot be read.").AddData(device.Identifier.ToString()));
				return Disposable.Empty;
			}

			return new DisposableGroup(sub1, sub2);
		});
	}
}
