/*
 * Estimates a whole-body center of mass from a dictionary of keypoint coordinates, a body mass and
 * a gender. Calculate walks every body line in the shared constants table and turns its keypoints
 * into one or two segment centers by interpolating along the line. Each center is paired, in the
 * same order, with a mass taken as a gender-specific fraction of body mass. GetCoMPixelPosition
 * then combines these parallel lists into one mass-weighted average point.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureCenterOfMassModel : IMotionCaptureCenterOfMassModel
{
    public Vector3? Calculate(
        Dictionary<Halpe26Keypoint, Vector3?> keyPointsCoordinates,
        float[] keyPointsConfidence,
        double bodyMass,
        GenderEnum gender)
    {
        // A non-positive mass would give zero or negative weights, so no result is produced.
        if (bodyMass <= 0) return null;
        var pointsComs = new List<Vector3>();
        var massComs = new List<float>();
        foreach (var (line, bodyComSegments) in MotionCaptureCenterOfMassConstants.LinksCoMInfo)
        {
            // The per-line ratio is a fraction along the segment, chosen by gender. The neck ratio
            // is scaled by 1.5, so a table value of 0.4 becomes 0.6.
            var ratio = (float)(
                MotionCaptureCenterOfMassConstants.CoMSegConstants[gender][line]
                * (line == MotionCaptureCenterOfMassBodyLines.StickNeck ? 1.5 : 1)
            );
            bool hasValidPoints = true;
            // Every keypoint listed for the line must exist and be non-null. A single missing
            // point makes the whole result null instead of a partial estimate.
            for (int i = 0; i < bodyComSegments.Length; i++)
            {
                var keyPoint = bodyComSegments[i];
                if (!keyPointsCoordinates.TryGetValue(keyPoint, out var pointValue) || pointValue == null)
                {
                    hasValidPoints = false;
                    break;
                }
            }
            if (!hasValidPoints)
            {
                return null;
            }
            // Indices 0 to 3 are read for every line, so each segment array needs at least four
            // keypoints.
            var p1 = keyPointsCoordinates[bodyComSegments[0]]!.Value;
            var p2 = keyPointsCoordinates[bodyComSegments[1]]!.Value;
            var p3 = keyPointsCoordinates[bodyComSegments[2]]!.Value;
            var p4 = keyPointsCoordinates[bodyComSegments[3]]!.Value;
            switch (line)
            {
                case MotionCaptureCenterOfMassBodyLines.StickNeck:
                case MotionCaptureCenterOfMassBodyLines.StickShoulders:
                    // Midpoints of p1–p2 and p3–p4 form one axis, and the center lies at ratio
                    // along it, giving one point and one mass.
                    var p1p2 = ComputeSegmentPoint(p1, p2, 0.5f);
                    var p3p4 = ComputeSegmentPoint(p3, p4, 0.5f);
                    var com = ComputeSegmentPoint(p1p2, p3p4, ratio);
                    pointsComs.Add(com);
                    massComs.Add((float)(bodyMass * MotionCaptureCenterOfMassConstants.CoMMassConstants[gender][line]));
                    break;
                case MotionCaptureCenterOfMassBodyLines.StickLeftArm:
                case MotionCaptureCenterOfMassBodyLines.StickLeftArmantebrachium:
                case MotionCaptureCenterOfMassBodyLines.StickLeftLeg:
                case MotionCaptureCenterOfMassBodyLines.StickLeftShank:
                    // Two centers are built, p1→p3 and p2→p4, and each gets the same mass. This
                    // keeps positions and masses index-aligned.
                    var comLeft = ComputeSegmentPoint(p1, p3, ratio);
                    var comRight = ComputeSegmentPoint(p2, p4, ratio);
                    pointsComs.Add(comLeft);
                    pointsComs.Add(comRight);
                    massComs.Add((float)(bodyMass * MotionCaptureCenterOfMassConstants.CoMMassConstants[gender][line]));
                    massComs.Add((float)(bodyMass * MotionCaptureCenterOfMassConstants.CoMMassConstants[gender][line]));
                    break;
                case MotionCaptureCenterOfMassBodyLines.StickLeftFoot:
                case MotionCaptureCenterOfMassBodyLines.StickRightFoot:
                    // Each foot center lies at ratio from a toe point (indices 4 and 5) toward the
                    // midpoint of the matching keypoint pair.
                    var ankle = ComputeSegmentPoint(p1, p3, 0.5f);
                    var ankle2 = ComputeSegmentPoint(p2, p4, 0.5f);
                    var bigToeLeft = keyPointsCoordinates[bodyComSegments[4]]!.Value;
                    var bigToeRight = keyPointsCoordinates[bodyComSegments[5]]!.Value;
                    var comLeftFoot = ComputeSegmentPoint(bigToeLeft, ankle, ratio);
                    var comRightFoot = ComputeSegmentPoint(bigToeRight, ankle2, ratio);
                    pointsComs.Add(comLeftFoot);
                    pointsComs.Add(comRightFoot);
                    massComs.Add((float)(bodyMass * MotionCaptureCenterOfMassConstants.CoMMassConstants[gender][line]));
                    massComs.Add((float)(bodyMass * MotionCaptureCenterOfMassConstants.CoMMassConstants[gender][line]));
                    break;
                default:
                    // Any line missing from this switch stops the calculation rather than being
                    // skipped silently.
                    throw new ArgumentOutOfRangeException(
                        nameof(line),
                        "Cannot calculate center of mass for new skeleton line"
                    ).AddData(line, nameof(line));
            }
        }
        return GetCoMPixelPosition(pointsComs, massComs);
    }

    /// <summary>
    /// Linear interpolation: ratio 0 gives p1 and 1 gives p2, while values outside 0–1 extrapolate.
    /// For p1=(0,0,0), p2=(10,20,0) and ratio 0.25, the result is (2.5,5,0).
    /// </summary>
    private static Vector3 ComputeSegmentPoint(Vector3 p1, Vector3 p2, float ratio)
    {
        var X = p1.X + ratio * (p2.X - p1.X);
        var Y = p1.Y + ratio * (p2.Y - p1.Y);
        var Z = p1.Z + ratio * (p2.Z - p1.Z);
        return new Vector3(X, Y, Z);
    }

    /// <summary>
    /// Requires masses to match positions index for index. For (0,0,0) with mass 1 and (4,0,0) with
    /// mass 3, X = (0·1 + 4·3) / 4 = 3.
    /// </summary>
    private static Vector3 GetCoMPixelPosition(List<Vector3> positions, List<float> masses)
    {
        float totalMass = 0;
        // Weighted sums accumulate in double to limit rounding across many segments.
        double posX = 0, posY = 0, posZ = 0;
        for (int i = 0; i < positions.Count; i++)
        {
            var mass = masses[i];
            totalMass += mass;
            var position = positions[i];
            posX += position.X * mass;
            posY += position.Y * mass;
            posZ += position.Z * mass;
        }
        return new Vector3(posX / totalMass, posY / totalMass, posZ / totalMass);
    }
}
