/*
 * Turns an activity's catalog capture entry into capture parameters, mapping trigger and variation
 * names to flag enums. For activities with a customizable duration, it overrides the durations
 * with the free-movement setting. The catalog is loaded once, on first use.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Activities;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Interfaces.Capture;
using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Capture;

public sealed class CurrentCaptureParametersService : ICurrentCaptureParametersService
{
	private readonly ICaptureSettings _captureSettings;
	private readonly Lazy<IActivityCatalog> _activityCatalog;

	public CurrentCaptureParametersService(
		ICaptureSettings captureSettings,
		IActivityCatalogLoaderService loaderService
	)
	{
		ArgumentNullException.ThrowIfNull(captureSettings);
		ArgumentNullException.ThrowIfNull(loaderService);

		_captureSettings	= captureSettings;
		// With ExecutionAndPublication, only one thread runs loaderService.Load and every caller
		// gets that one catalog instance.
		_activityCatalog	= new Lazy<IActivityCatalog>(loaderService.Load, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
	}

	private IActivityCatalog ActivityCatalog => _activityCatalog.Value;

	/// <summary>
	/// Throws ArgumentException when the catalog has no entry for the activity. For a customizable
	/// activity with a free-movement duration of 8 s, both CaptureDuration and AfterTriggerDuration
	/// become 8 s, and the before-trigger duration stays as the catalog sets it.
	/// </summary>
	public ICaptureParameters GetCaptureParametersForActivity(ActivityEnum activity)
	{
		var catalogActivity = ActivityCatalog.GetActivity(activity);

		if (catalogActivity is null)
		{
			throw new ArgumentException($"The specified activity could not be found in the catalog: {activity}");
		}

		var parameters = ConvertToCaptureParameters(catalogActivity.CaptureParameters);

		if (parameters.CustomizableCaptureDuration)
		{
			return parameters with
			{
				CaptureDuration = _captureSettings.FreeMovementCaptureDuration,
				AfterTriggerDuration = _captureSettings.FreeMovementCaptureDuration,
			};
		}

		return parameters;
	}

	private static CaptureParameters ConvertToCaptureParameters(ActivityCaptureParameters catalog)
	{
		// Manual is always set. Names are matched case-insensitively and unknown names are
		// skipped, so ["Audio", "foo"] gives Manual | Audio.
		var triggers = TriggerTypesEnum.Manual;
		foreach (var trigger in catalog.Triggers)
		{
			if (TriggerTypeMap.TryGetValue(trigger, out var triggerType))
			{
				triggers |= triggerType;
			}
		}

		// "none" maps to None, so it adds no flag.
		var variations = MovementVariationEnum.None;
		foreach (var variation in catalog.Variations)
		{
			if (VariationMap.TryGetValue(variation, out var variationType))
			{
				variations |= variationType;
			}
		}

		return new CaptureParameters(
			captureDuration: TimeSpan.FromSeconds(catalog.DurationSec),
			beforeTriggerDuration: TimeSpan.FromSeconds(catalog.BeforeTriggerSec),
			customizableCaptureDuration: catalog.Customizable,
			availableTriggerTypes: triggers,
			movementVariations: variations,
			targetTakeCount: catalog.TargetTakesPerPlayer
		);
	}

	/// <summary>
	/// The keys are the trigger names accepted from the catalog; any other name is dropped without
	/// error.
	/// </summary>
	private static readonly Dictionary<string, TriggerTypesEnum> TriggerTypeMap = new(StringComparer.OrdinalIgnoreCase)
	{
		["manual"]					= TriggerTypesEnum.Manual,
		["audio"]					= TriggerTypesEnum.Audio,
		["launch_monitor"]			= TriggerTypesEnum.LaunchMonitor,
		["countdown"]				= TriggerTypesEnum.AudioVisualCountdown,
		["force_jump_off"]			= TriggerTypesEnum.ForceJumpOff,
		["force_peak"]				= TriggerTypesEnum.ForcePeak,
		["cop_distribution_shift"]	= TriggerTypesEnum.CopDistributionShift,
	};

	private static readonly Dictionary<string, MovementVariationEnum> VariationMap = new(StringComparer.OrdinalIgnoreCase)
	{
		["none"]		= MovementVariationEnum.None,
		["left_foot"]	= MovementVariationEnum.LeftFoot,
		["right_foot"]	= MovementVariationEnum.RightFoot,
	};
}
