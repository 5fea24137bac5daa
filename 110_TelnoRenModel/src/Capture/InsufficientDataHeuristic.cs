/*
 * Flags a capture source that holds some data but none for the recorded interval once the capture
 * duration has passed. That duration is shifted by the device's own start offset. The check also
 * requires more than the 3 s start-up time defined by NoDataArrivingHeuristic, so it never fires
 * earlier.
 */
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Detects a device that has delivered data before, but has not delivered data for the current
/// recording once the capture duration has passed.
/// </summary>
public sealed class InsufficientDataHeuristic : CaptureSourceProblemHeuristicBase
{
	private readonly ICaptureModelSourceInterval? _captureModelSourceInterval;
	/// <summary>
	/// Separate from the base class's private flag, so this override can guard its own extra
	/// disposal.
	/// </summary>
	private bool _isDisposed;
	private TimeSpan _captureDuration = TimeSpan.Zero;
	private readonly DisposableGroup _cds = new();

	public InsufficientDataHeuristic(
		ICaptureModelSource captureModelSource,
		ICurrentCaptureParametersModel currentCaptureParametersModel)
		: base(captureModelSource)
	{
		ArgumentNullException.ThrowIfNull(currentCaptureParametersModel, nameof(currentCaptureParametersModel));

		_captureModelSourceInterval = captureModelSource as ICaptureModelSourceInterval;

		Description = "Insufficient data received";
		Severity = SeverityEnum.Warning;

		currentCaptureParametersModel
			.CurrentCaptureParameters
			.Subscribe(parameters => { _captureDuration = parameters.CaptureDuration; })
			.AddTo(_cds);
	}
	
	public override void Update(
		TimeInterval triggerTimeInterval,
		TimeSpan triggerTime)
	{
		if (_captureModelSourceInterval == null)
		{
			return;
		}

		if (!_captureModelSourceInterval.IsEnabled)
		{
			return;
		}

		// Unlike the early returns above, a source that is not buffering clears the flag, so a
		// problem from the last recording does not persist.
		if (CaptureModelSource.BufferingStartTime is null)
		{
			IsProblemDetected = false;
			
			return;
		}

		var duration = triggerTime - CaptureModelSource.BufferingStartTime.Value;

		var availableDataInterval = _captureModelSourceInterval.AvailableDataInterval;

		if (!availableDataInterval.HasValue)
		{
			return;
		}

		// The offset is how far after buffering start the device's data begins, and it may be
		// negative. Example: buffering at 10 s, data from 11 s and duration 5 s give a limit of 6
		// s. A trigger at 17 s (7 s elapsed, also above 3 s) marks the data late.
		var deviceOffsetTime = availableDataInterval.Value.Start - CaptureModelSource.BufferingStartTime.Value;

		var lateDataCalculation = _captureDuration + deviceOffsetTime;

		var deviceNotDeliveredDataOnTime =
			duration > lateDataCalculation &&
			duration > NoDataArrivingHeuristic.TimeForDeviceToStartDeliveringData;

		var hasNoDataForRecordedInterval =
			!_captureModelSourceInterval.HasDataForInterval;

		var hasDataForAnyInterval = availableDataInterval.Value.Duration > TimeSpan.Zero;

		IsProblemDetected =
			deviceNotDeliveredDataOnTime &&
			hasNoDataForRecordedInterval &&
			hasDataForAnyInterval;

	}

	public override void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		try
		{
			base.Dispose();
			_cds.Dispose();
		}
		finally
		{
			_isDisposed = true;
		}
	}
}
