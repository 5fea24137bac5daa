/*
 * Converts a parsed BVH skeleton and its motion data into a Joint tree and a MotionData holding
 * per-joint channel data and a frame rate. ToModel creates the shared MotionData and starts a
 * depth-first recursion at the root with no parent. Each ConvertJoint call builds the joint,
 * records its data and then converts and attaches its children in order.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities.Bvh.Types;
using System.Linq;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public static class BvhConverter
{
    public static (Joint rootJoint, MotionData motionData) ToModel(BvhHierarchy bvhHierarchy, BvhMotionData bvhMotionData)
    {
        // Fps is the reciprocal of the frame time, so a frame time of 0.04 s gives 25 frames per
        // second.
        var motionData = new MotionData()
        {
            Fps = 1 / bvhMotionData.FrameTime
        };
        var rootJoint = ConvertJoint(bvhHierarchy, bvhMotionData, null, motionData);

        return (rootJoint, motionData);
    }

    private static Joint ConvertJoint(BvhHierarchy bvhHierarchy, BvhMotionData bvhMotionData, Joint parentJoint, MotionData motionData)
    {
        var joint = new Joint(parentJoint, bvhHierarchy.Name, bvhHierarchy.Offset);

        // End sites are kept in the tree but get no entry in motionData.Data.
        if (bvhHierarchy.Type != BvhNodeTypeEnum.EndSite)
        {
            var jointData = bvhMotionData.Data[bvhHierarchy].ToList();
            motionData.Data.Add(joint, jointData);
        }

        foreach (var childBvhHierarchy in bvhHierarchy.Children)
        {
            var childJoint = ConvertJoint(childBvhHierarchy, bvhMotionData, joint, motionData);
            joint.Children.Add(childJoint);
        }

        return joint;
    }
}
