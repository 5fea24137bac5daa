/*
 * Copies and walks joint trees and maps pixel coordinates into a viewport two units wide, centred
 * on zero, with its height set by the image aspect ratio. The three NormalizeToViewPort overloads
 * all funnel into NormalizeVector, which picks position mapping (shifted to the centre) or offset
 * mapping (scaled only).
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using MelraLin.Utils.Types;
using PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;

public static class JointExtensions
{
    /// <summary>
    /// Deep-copies name, offset, Id and children recursively, wiring each copy to its cloned
    /// parent; Position and ConfidenceValue are not copied, and the clone equals the original
    /// because the Id is kept.
    /// </summary>
    public static Joint Clone(this Joint joint, Joint parentClone)
    {
        Joint clone = new(parentClone,
                              joint.Name,
                              joint.Offset,
                              joint.Id);
        foreach (Joint child in joint.Children)
        {
            clone.Children.Add(child.Clone(clone));
        }

        return clone;
    }

    /// <summary>
    /// Pre-order, depth-first: the action sees a parent before any of its children.
    /// </summary>
    public static void Traverse(this Joint joint, Action<Joint> action)
    {
        action.Invoke(joint);
        foreach (Joint child in joint.Children)
        {
            child.Traverse(action);
        }
    }

    public static Dictionary<Halpe26Keypoint, Vector3?> NormalizeToViewPort(Dictionary<Halpe26Keypoint, Vector3?> joints,
                                                                                 Size imageSize)
    {
        Dictionary<Halpe26Keypoint, Vector3?> normalized = [];

        foreach ((Halpe26Keypoint joint, Vector3? position) in joints)
        {
            // Null positions stay null, so every input key appears in the result.
            normalized[joint] = position.HasValue != false
                                    ? NormalizeVector(false, position.Value, imageSize)
                                    : null;
        }

        return normalized;
    }

    public static Dictionary<Halpe26Keypoint, List<Vector3>> NormalizeToViewPort(Dictionary<Halpe26Keypoint, List<Vector3>> joints,
                                                                                 Size imageSize)
    {
        Dictionary<Halpe26Keypoint, List<Vector3>> normalized = [];

        foreach ((Halpe26Keypoint joint, List<Vector3> positions) in joints)
        {
            List<Vector3> normalizedPath = positions.Select(position => NormalizeVector(false, position, imageSize)).ToList();
            normalized[joint] = normalizedPath;
        }

        return normalized;
    }

    public static void NormalizeToViewPort(this Joint root, Size imageSize)
    {
        // Only the root, matched by Id, is mapped as an absolute position; every other joint's
        // offset is relative to its parent, so it is scaled but not shifted to the centre.
        root.Traverse(joint => joint.Offset = NormalizeVector(root.Equals(joint) == false,
                                                              joint.Offset,
                                                              imageSize));
    }

    private static Vector3 NormalizeVector(bool isOffset, Vector3 vector, Size imageSize)
    {
        // Example: a 1920x1080 image gives aspect 1.7778, visible width 2 and visible height
        // 1.125.
        double aspectRatio = (double)imageSize.Width / imageSize.Height;
        double visibleWidth = 2;
        double visibleHeight = visibleWidth / aspectRatio;

        if (isOffset)
        {
            return NormalizeOffset(vector,
                                   imageSize,
                                   visibleWidth,
                                   visibleHeight);
        }

        return NormalizePosition(vector,
                                 imageSize,
                                 visibleWidth,
                                 visibleHeight);
    }

    private static Vector3 NormalizePosition(Vector3 position,
                                             Size imageSize,
                                             double visibleWidth,
                                             double visibleHeight)
    {
        // For that image pixel (0,0) maps to (-1, 0.5625) and (960,540) to (0,0); the sign flip on
        // Y makes larger pixel Y lower in the viewport, Z is dropped and results round to five
        // decimals.
        double vectorX = (position.X / imageSize.Width - 0.5) * visibleWidth;
        double vectorY = (position.Y / imageSize.Height - 0.5) * visibleHeight * -1;
        return new Vector3(Math.Round(vectorX, 5), Math.Round(vectorY, 5), 0);
    }

    private static Vector3 NormalizeOffset(Vector3 offset,
                                           Size imageSize,
                                           double visibleWidth,
                                           double visibleHeight)
    {
        // No centring shift: an offset of (192,108) on a 1920x1080 image becomes (0.2, -0.1125).
        double vectorX = offset.X / imageSize.Width * visibleWidth;
        double vectorY = offset.Y / imageSize.Height * visibleHeight * -1;
        return new Vector3(Math.Round(vectorX, 5), Math.Round(vectorY, 5), 0);
    }
}
