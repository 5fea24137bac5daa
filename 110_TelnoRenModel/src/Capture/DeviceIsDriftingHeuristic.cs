/*
 * Flags a capture source whose data exists but lies away from the trigger time once a recording
 * has run past the capture duration, checked on each Update.
 */
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Detects a device that has data, but not for the recorded interval and not close to the trigger time,
/// i.e. its clock is drifting from the local clock.
/// </summary>
public sealed class DeviceIsDriftingHeuristic : CaptureSourceProblemHeuristicBase
{
	private readonly ICaptureModelSourceInterval? _captureModelSourceInterval;
	private TimeSpan _captureDuration = TimeSpan.Zero;
	private readonly DisposableGroup _cds = new();

	public DeviceIsDriftingHeuristic(
		ICaptureModelSource captureModelSource,
		ICurrentCaptureParametersModel currentCaptureParametersModel)
		: base(captureModelSource)
	{
		ArgumentNullException.ThrowIfNull(currentCaptureParametersModel, nameof(currentCaptureParametersModel));

		_captureModelSourceInterval = captureModelSource as ICaptureModelSourceInterval;

		Description = "Device is not synchronized (clock is drifting)";
		Severity = SeverityEnum.Warning;

		// The duration starts at zero until parameters arrive, so before the first emission any
		// active recording already counts as exceeding it.
		currentCaptureParametersModel
			.CurrentCaptureParameters
			.Subscribe(parameters => { _captureDuration = parameters.CaptureDuration; })
			.AddTo(_cds);
	}


	public override void Update(
		TimeInterval triggerTimeInterval,
		TimeSpan triggerTime)
	{
		// Sources without interval data, disabled sources and sources with no available interval
		// return early and leave IsProblemDetected at its previous value.
		if (_captureModelSourceInterval == null)
		{
			return;
		}

		if (!_captureModelSourceInterval.IsEnabled)
		{
			return;
		}

		var recording = CaptureModelSource.BufferingStartTime is not null;

		var recordingTimeExceedsCaptureDuration =
			recording && (triggerTime - CaptureModelSource.BufferingStartTime!.Value) >= _captureDuration;

		var hasNoDataForRecordedInterval =
			!_captureModelSourceInterval.HasDataForInterval;

		var availableDataInterval = _captureModelSourceInterval.AvailableDataInterval;

		if (!availableDataInterval.HasValue)
		{
			return;
		}

		var hasDataForAnyInterval = availableDataInterval.Value.Duration > TimeSpan.Zero;

		// Example: buffering from 10 s, capture duration 5 s, trigger at 16 s and data ending at
		// 14 s give 6 s ≥ 5 s and a 2 s gap over 500 ms. The flag is then set if the recorded
		// interval has no data and the available interval is non-empty.
		var triggerIsNotCloseToData = (triggerTime - availableDataInterval.Value.End).Abs() > 500.ms();

		IsProblemDetected =
			recording &&
			recordingTimeExceedsCaptureDuration &&
			hasNoDataForRecordedInterval &&
			hasDataForAnyInterval &&
			triggerIsNotCloseToData;
	}

	public override void Dispose()
	{
		base.Dispose();
		_cds.Dispose();
	}
}
