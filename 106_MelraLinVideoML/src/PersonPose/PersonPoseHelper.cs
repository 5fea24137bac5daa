using System.Numerics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose;

namespace MelraLin.Video.ML.PersonPose;

public static class PersonPoseHelper
{
    public static PersonPoseResult GetEmptyPersonPoseResult(TimeSpan frameTimeStamp)
    {
        int numberOfKeypoints = Enum.GetNames<Halpe26Keypoint>().Length - 1;
        var emptyKeypoints = new Vector2[numberOfKeypoints];
        var emptyScores = new float[numberOfKeypoints];
        var emptyPoseDetectionResult = new PoseDetectionResult(emptyKeypoints, emptyScores);
        var emptyPersonDetectionResult = new PersonDetectionResult(0, 0, 0, 0, 0, 0);
        var emptyPoses = ToKeypointDictionary(new[] { emptyPoseDetectionResult }, frameTimeStamp);
        return new PersonPoseResult(new[] { emptyPersonDetectionResult }, new[] { emptyPoseDetectionResult }, emptyPoses,
            true);
    }

    public static List<Dictionary<Halpe26Keypoint, Position>> ToKeypointDictionary(
        this IEnumerable<PoseDetectionResult> posesArray, TimeSpan valueMediaTimeStart)
    {
        var poses = new List<Dictionary<Halpe26Keypoint, Position>>();
        foreach (var pose in posesArray)
        {
            var poseDictionary = new Dictionary<Halpe26Keypoint, Position>();
            for (var i = 0; i < pose.KeyPoints.Length; i++)
            {
                var keyPoint = pose.KeyPoints[i];
                var confidence = pose.Scores[i];
                var keypointIndex = i + 1;
                if (!Enum.IsDefined(typeof(Halpe26Keypoint), keypointIndex))
                {
                    throw new IndexOutOfRangeException(
                        $"The keypoint index {keypointIndex} is out of range for the Halpe26 structure");
                }

                poseDictionary[(Halpe26Keypoint)keypointIndex] = new Position()
                {
                    X = keyPoint.X,
                    Y = keyPoint.Y,
                    Z = 0,
                    Confidence = confidence,
                    TimestampTicks = valueMediaTimeStart.Ticks
                };
            }

            poses.Add(poseDictionary);
        }

        return poses;
    }
    private static readonly Dictionary<Halpe26Keypoint, int> _keypointIndices = Enum.GetValues<Halpe26Keypoint>()
        .ToDictionary(k => k, k => (int)k);

}
