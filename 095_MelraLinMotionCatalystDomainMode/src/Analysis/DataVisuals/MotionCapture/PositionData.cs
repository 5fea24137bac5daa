using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

public sealed record PositionData(
	Dictionary<Halpe26Keypoint, List<Position>> FilteredAndNormalizedKeyPoints,
	List<KeypointData> RawKeyPoints,
	List<PersonDetection> RawPersonDetections,
	Size ImageSize,
	FrameLookup? Lookup = null,
	FrameCache? Cache = null)
{
	public int FrameCount
	{
		get
		{
			// The cache wins over the lookup, and both win over the keypoint lists, when more than
			// one source is present.
			if (Cache != null)
				return Cache.Frames.Length;
			
			if (Lookup != null)
				return Lookup.FrameTicks.Length;
			
			// Like MotionData, the count comes from the first keypoint list and assumes all lists
			// share its length.
			return FilteredAndNormalizedKeyPoints.Count > 0 ? FilteredAndNormalizedKeyPoints.FirstOrDefault().Value.Count : 0;
		}
	}
}

/// <summary>
/// Pre-indexed frame lookup for O(1) per-frame access (no binary search needed).
/// </summary>
public sealed class FrameLookup(
	long[] frameTicks,
	long ticksPerFrame,
	long startTicks,
	int[][] jointSampleIndices,   // [28][frameCount] pre-baked nearest-sample index per joint per frame
	int[] personDetectionIndices) // [frameCount] pre-baked nearest-sample index per person bbox per frame
{
	/// <summary>
	/// The number of rows expected in JointSampleIndices.
	/// </summary>
	public const int JointCount = 28;

	public long[] FrameTicks { get; } = frameTicks;
	
	public long TicksPerFrame { get; } = ticksPerFrame;
	
	public long StartTicks { get; } = startTicks;
	
	public int[][] JointSampleIndices { get; } = jointSampleIndices;
	
	public int[] PersonDetectionIndices { get; } = personDetectionIndices;

	/// <summary>Returns the frame index for a given playback tick, or -1 if out of range.</summary>
	public int GetFrameIndex(long ticks)
	{
		if (TicksPerFrame <= 0 || FrameTicks.Length == 0)
			return -1;
		
		var relative = ticks - StartTicks;
		
		// The upper bound is one full frame past the last frame start, so with 3 frames of 40
		// ticks a relative tick of 120 is still accepted and clamps to index 2.
		if (relative < 0 || relative > (FrameTicks.Length - 1) * TicksPerFrame + TicksPerFrame)
			return -1;
		
		return Math.Clamp((int)(relative / TicksPerFrame), 0, FrameTicks.Length - 1);
	}
}
