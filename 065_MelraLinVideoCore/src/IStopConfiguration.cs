/*
 * Stop rule for a capture: ShouldStop tests an interval, UpdateStopTrigger takes a frame start
 * time, and AwaitStop waits with cancellation.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

public interface IStopConfiguration
{
	bool ShouldStop(TimeInterval currentTimeInterval);
	void UpdateStopTrigger(TimeSpan valueMediaTimeStart);

	/// <summary>
	/// Gets the intervalToCapture
	/// </summary>
	TimeInterval IntervalToCapture { get; }

	Task AwaitStop(CancellationToken ct);
}
