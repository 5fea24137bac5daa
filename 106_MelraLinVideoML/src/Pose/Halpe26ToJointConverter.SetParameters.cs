using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using System.Numerics;

namespace MelraLin.Video.ML.Pose;

public static partial class Halpe26ToJointConverter
{
    /// <summary>
    /// Fills position, offset from the parent and confidence of every joint under <paramref name="root"/>.
    /// A joint's name is its keypoint's name; keypoint k sits at index k - 1 of the detection arrays
    /// (None takes 0). With <paramref name="rootAtOrigin"/> all positions are relative to the root's.
    /// </summary>
    private static void SetParameters(Joint root, Vector2[] keypoints, float[] scores, bool rootAtOrigin)
    {
        var rootPoint = keypoints[KeypointIndices[Enum.Parse<Halpe26Keypoint>(root.Name)] - 1];
        var origin = rootAtOrigin ? rootPoint : Vector2.Zero;

        var pending = new Stack<(Joint Joint, Joint Parent)>();
        pending.Push((root, null));
        while (pending.Count > 0)
        {
            var (joint, parent) = pending.Pop();
            var index = KeypointIndices[Enum.Parse<Halpe26Keypoint>(joint.Name)] - 1;
            var point = keypoints[index] - origin;

            joint.Position = new MelraLin.Utils.Types.Vector3(point.X, point.Y, 0);
            joint.Offset = parent is null ? joint.Position : joint.Position - parent.Position;
            joint.ConfidenceValue = scores[index];

            // A parent is always filled before its children, so their offsets see its final position.
            foreach (var child in joint.Children)
            {
                pending.Push((child, joint));
            }
        }
    }
}
