/*
 * Builds a parent-linked tree of Joint objects from a Halpe26 pose detection result and returns
 * its Hip joint as the root. Joints are created lazily, one per keypoint, while walking
 * SkeletonUtil.JointConnections. Their names come from interned enum strings cached in a
 * concurrent dictionary. Once every connection is linked, SetParameters is applied to the root
 * with the detection's keypoints and scores. The out dictionary gives direct access to each
 * created joint by keypoint.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using System.Collections.Concurrent;
using System.Numerics;

namespace MelraLin.Video.ML.Pose;

public static partial class Halpe26ToJointConverter
{
    private static readonly Dictionary<Halpe26Keypoint, int> KeypointIndices = CreateKeypointIndices();
    
    /// <summary>
    /// Interned names of keypoints, avoids allocation with joints.
    /// </summary>
    private static readonly ConcurrentDictionary<Halpe26Keypoint, string> InternedNames = new();

    /// <summary>
    /// Maps every enum value to its underlying integer, presized to the number of declared values.
    /// </summary>
    private static Dictionary<Halpe26Keypoint, int> CreateKeypointIndices()
    {
        var all = Enum.GetValues<Halpe26Keypoint>();
        var dict = new Dictionary<Halpe26Keypoint, int>(all.Length);
        foreach (var keypoint in all)
        {
            dict[keypoint] = (int)keypoint;
        }
        return dict;
    }
    
    private static string GetInternedName(Halpe26Keypoint keypoint)
    {
        // Interning makes every joint for a keypoint share one string instance; if concurrent
        // first calls both run the factory, string.Intern still yields the same instance.
        return InternedNames.GetOrAdd(keypoint, static k => string.Intern(k.ToString()));
    }

    /// <summary>
    /// Converts halpe 26 pose detection to joint structure used for motion capture.
    /// </summary>
    public static Joint ConvertToJointStructure(
        PoseDetectionResult poseResult,
        out Dictionary<Halpe26Keypoint, Joint> joints,
        bool rootAtOrigin = false)
    {
        var keypoints = poseResult.KeyPoints;
        var scores = poseResult.Scores;
        var allKeypoints = Enum.GetValues<Halpe26Keypoint>();

        joints = new Dictionary<Halpe26Keypoint, Joint>(allKeypoints.Length);
        
        foreach (var (target, source) in SkeletonUtil.JointConnections)
        {
            // Pairs whose source is the enum value zero are skipped, so they create neither joint.
            if (source == 0) continue;

            // A keypoint first met as a source gets a joint with no parent; if it later appears as
            // a target, that existing joint is reused and keeps no parent.
            if (!joints.TryGetValue(source, out var parent))
            {
                parent = new Joint(
                    GetInternedName(source),
                    default,
                    default);
                joints[source] = parent;
            }

            if (!joints.TryGetValue(target, out var child))
            {
                child = new Joint(parent, GetInternedName(target), default, default);
                joints[target] = child;
            }

            parent.Children.Add(child);
        }

        // Throws KeyNotFoundException if the connection table never mentions Hip (the pelvis, root of the table).
        var root = joints[Halpe26Keypoint.Hip]; 

        // Joints are left with default trailing arguments until this call receives the finished
        // tree.
        SetParameters(root, keypoints, scores, rootAtOrigin);
        
        return root;
    }
}
