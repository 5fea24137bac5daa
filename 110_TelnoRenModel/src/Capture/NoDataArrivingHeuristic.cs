/*
 * Flags an enabled interval source whose available data interval still equals TimeInterval.Zero
 * more than 3 s after buffering started. InsufficientDataHeuristic uses the same 3 s constant as
 * its start-up wait.
 */
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Detects a device that has not delivered any data some time after buffering started.
/// </summary>
public sealed class NoDataArrivingHeuristic : CaptureSourceProblemHeuristicBase
{
	public static readonly TimeSpan TimeForDeviceToStartDeliveringData = 3.s();

	private readonly ICaptureModelSourceInterval? _captureModelSourceInterval;

	public NoDataArrivingHeuristic(
		ICaptureModelSource captureModelSource)
		: base(captureModelSource)
	{
		_captureModelSourceInterval = captureModelSource as ICaptureModelSourceInterval;

		Description = "No data received";
		Severity = SeverityEnum.Warning;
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

		// Static Equals compares the nullable interval with Zero, so a null interval never matches
		// and does not trigger. Example: buffering at 10 s and trigger at 13.5 s give 3.5 s > 3 s.
		IsProblemDetected =
			CaptureModelSource.BufferingStartTime is not null &&
			triggerTime - CaptureModelSource.BufferingStartTime.Value > TimeForDeviceToStartDeliveringData &&
			Equals(_captureModelSourceInterval.AvailableDataInterval, TimeInterval.Zero);
	}
}
