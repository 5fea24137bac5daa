using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using System.Text.Json.Serialization;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

public sealed record PoseData
{
	[JsonConverter(typeof(CleanPersonPoseResultConverter))]
	public required PersonPose.PersonPoseResult PersonPoseResult { get; init; }
	
	public required Dictionary<Halpe26Keypoint, Vector3?> JointPositions { get; init; }
	
	public required Size ImageSize { get; init; }
}

/// <summary>Pre-computed pose data for each frame of a clip.</summary>
public sealed class FrameCache(PoseData[] frames, long startTicks, long ticksPerFrame)
{
	public PoseData[] Frames { get; } = frames;
	
	public long StartTicks { get; } = startTicks;
	
	public long TicksPerFrame { get; } = ticksPerFrame;
	
	/// <summary>Returns the cached frame nearest to the given video-ticks, or null if no frames are cached.</summary>
	public PoseData? GetFrame(long ticks)
	{
		// A non-positive frame step would divide by zero or give a nonsense index, so an empty or
		// degenerate cache returns null instead.
		if (TicksPerFrame <= 0 || Frames.Length == 0)
			return null;

		// Integer division floors toward zero, so with StartTicks 1000 and 40 ticks per frame,
		// tick 1079 maps to index 1.
		var index = (int)((ticks - StartTicks) / TicksPerFrame);
		// Ticks before the start or past the end snap to the first or last frame rather than
		// failing.
		index = Math.Clamp(index, 0, Frames.Length - 1);

		return Frames[index];
	}
}
