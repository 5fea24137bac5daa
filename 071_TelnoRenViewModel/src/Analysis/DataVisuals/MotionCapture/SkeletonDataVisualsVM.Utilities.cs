/*
 * Helpers shared by the overlay partials. GetPosition resolves a keypoint to its current 3D
 * position and uses the origin as the "no position" value that the update passes test for.
 * GetNeighbors collects the positions of all joints connected to one keypoint. AddOrRemoveVisual
 * shows or hides a visual in _visualCollection without duplicating it.
 */
using System;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Extensions;
using Halpe26Keypoint = MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed partial class SkeletonDataVisualsVM
{
    private Point3D GetPosition(Halpe26Keypoint joint)
    {
        if (joint == Halpe26Keypoint.None)
        {
            return default;
        }

        if (Kinematic.Joints.TryGetValue(joint, out var jointVm))
        {
            return jointVm.Position?.ToPoint3D() ?? default;
        }

        // A keypoint missing from Kinematic.Joints is treated as an error, not as a missing
        // position.
        throw new IndexOutOfRangeException($"Cannot find visual for joint: {joint}");
    }

    private Point3DCollection GetNeighbors(Halpe26Keypoint joint)
    {
        var neighbours = new Point3DCollection();
        // Add connected points
        foreach (var (k, v) in SkeletonUtil.JointConnections)
        {
            Halpe26Keypoint j1;
            Halpe26Keypoint j2;
            (j1, j2) = (k, v);

            // Connections with no second end are skipped. A connection whose first end is None
            // still yields the origin, which hides the angle arc.
            if (j2 == Halpe26Keypoint.None)
            {
                continue;
            }

            if (j2 == joint)
            {
                neighbours.Add(GetPosition(j1));
            }
            else if (j1 == joint)
            {
                neighbours.Add(GetPosition(j2));
            }
        }

        return neighbours;
    }

    private void AddOrRemoveVisual(Visual3D? visual, bool add)
    {
        if (visual is null)
        {
            return;
        }

        if (add)
        {
            // Contains guards against adding a visual twice; removing a visual that is absent does
            // nothing.
            if (!_visualCollection.Contains(visual))
            {
                _visualCollection.Add(visual);
            }
        }
        else
        {
            _visualCollection.Remove(visual);
        }
    }
}
