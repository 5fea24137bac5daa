/*
 * Raises an Error-severity problem while a source that exposes connection state is enabled but not
 * connected, re-checked on every Update.
 */
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Detects an enabled device that is not connected.
/// </summary>
public sealed class NotConnectedHeuristic : CaptureSourceProblemHeuristicBase
{
	private readonly ICaptureModelSourceWithConnection? _captureModelSource;

	public NotConnectedHeuristic(ICaptureModelSource captureModelSource)
		: base(captureModelSource)
	{
		Description = "Device not connected";
		Severity = SeverityEnum.Error;
		_captureModelSource = captureModelSource as ICaptureModelSourceWithConnection;
	}
	
	public override void Update(
		TimeInterval triggerTimeInterval,
		TimeSpan triggerTime)
	{		
		// Sources without connection state are skipped, so IsProblemDetected stays at its initial
		// false.
		if (_captureModelSource != null)
		{
			IsProblemDetected = _captureModelSource.IsEnabled && !_captureModelSource.IsConnected;
		}
	}
}
