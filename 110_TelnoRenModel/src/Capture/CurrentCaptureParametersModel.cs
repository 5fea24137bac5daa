/*
 * Publishes the capture parameters for the current sport activity as one shared observable. They
 * are recomputed whenever capture settings are saved or the activity changes.
 */
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using System;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

public sealed class CurrentCaptureParametersModel : ICurrentCaptureParametersModel
{
	public CurrentCaptureParametersModel(
		ISportActivityModel sportActivityModel,
		ICurrentCaptureParametersService currentCaptureParametersService,
		CaptureSettings captureSettings
	)
	{
		ArgumentNullException.ThrowIfNull(currentCaptureParametersService);

		// The saved-settings value is ignored and only triggers recomputation, and CombineLatest
		// waits until both sources have emitted. Replay(1) with RefCount shares one upstream
		// subscription and gives late subscribers the latest parameters.
		CurrentCaptureParameters = captureSettings
			.GetSavedObservable()
			.CombineLatest(sportActivityModel.Activity, (_, activity) => currentCaptureParametersService.GetCaptureParametersForActivity(activity))
			.DistinctUntilChanged()
			.Replay(1)
			.RefCount()
			.CastToNonBlocking<ICaptureParameters>();
	}
	
	public IObservable<ICaptureParameters> CurrentCaptureParameters { get; }
}
