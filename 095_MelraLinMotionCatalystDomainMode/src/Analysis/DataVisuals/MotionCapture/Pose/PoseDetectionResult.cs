/*
 * Pairs detected 2D keypoints with their scores; Length counts keypoints, not scores.
 */
using System.Numerics;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;

public sealed record PoseDetectionResult(System.Numerics.Vector2[] KeyPoints, float[] Scores)
{
	public int Length => KeyPoints.Length;
}
