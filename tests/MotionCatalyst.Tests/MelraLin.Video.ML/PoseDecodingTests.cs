using System.Drawing;
using System.Numerics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.Pose;
using Xunit;
using Size = MelraLin.Utils.Types.Size;

namespace MotionCatalyst.Tests.VideoML
{
    /// <summary>
    /// Post-processing of the pose and person models on output arrays built here: SimCC keypoint decoding,
    /// person box decoding with non-maximum suppression, and the keypoint order of the Halpe26 skeleton.
    /// </summary>
    public class PoseDecodingTests
    {
        [Fact]
        public void Simcc_decoding_takes_the_strongest_bin_per_axis_divided_by_the_split_ratio()
        {
            // Two keypoints, 4 x bins and 3 y bins each, split ratio 2.
            float[] simccX = [0.1f, 0.9f, 0.2f, 0.3f, /* keypoint 1 */ -0.5f, -0.2f, -0.1f, -0.3f];
            float[] simccY = [0.2f, 0.1f, 0.8f, /* keypoint 1 */ -0.4f, -0.6f, -0.2f];
            var keypoints = new Vector2[2];
            var scores = new float[2];

            PoseHelpers.GetSimccMaximum(2, 4, 3, simccX, simccY, keypoints, scores, 2f);

            Assert.Equal(new Vector2(0.5f, 1.0f), keypoints[0]);
            Assert.Equal(0.9f, scores[0]);
            // No positive response on either axis: the keypoint is reported missing at (-1, -1).
            Assert.Equal(new Vector2(-1f, -1f), keypoints[1]);
            Assert.Equal(-0.1f, scores[1]);
        }

        [Fact]
        public void Person_boxes_below_the_score_threshold_or_overlapping_a_stronger_box_are_dropped_and_the_rest_scaled_to_the_frame()
        {
            // Four boxes (x1, y1, x2, y2) in the 640x640 model input; the frame is 1280x1280.
            float[] dets =
            [
                10, 10, 110, 210,    // strongest
                12, 12, 112, 212,    // almost the same box, weaker: suppressed
                300, 300, 400, 400,  // apart: kept
                500, 500, 600, 600,  // under the threshold
            ];
            float[] scores = [0.9f, 0.8f, 0.7f, 0.3f];

            var results = PoseUtils.PostprocessNMS(dets, scores, [new Size(1280, 1280)], [new RectangleF(0, 0, 640, 640)], 4);

            var persons = Assert.Single(results);
            Assert.Equal(2, persons.Count);
            Assert.Equal((20f, 20f, 220f, 420f, 0.9f), (persons[0].X1, persons[0].Y1, persons[0].X2, persons[0].Y2, persons[0].MaxScore));
            Assert.Equal((600f, 600f, 800f, 800f, 0.7f), (persons[1].X1, persons[1].Y1, persons[1].X2, persons[1].Y2, persons[1].MaxScore));
        }

        [Fact]
        public void Person_boxes_are_shifted_by_the_letterbox_offset_of_their_own_frame()
        {
            // Two frames of one box each; the second frame was padded 80 px at the top.
            float[] dets = [100, 100, 200, 200, /* frame 1 */ 100, 180, 200, 280];
            float[] scores = [0.9f, 0.9f];

            var results = PoseUtils.PostprocessNMS(dets, scores, [new Size(640, 640), new Size(640, 480)],
                [new RectangleF(0, 0, 640, 640), new RectangleF(0, 80, 640, 480)], 1);

            Assert.Equal(2, results.Length);
            Assert.Equal((100f, 100f), (results[0][0].X1, results[0][0].Y1));
            Assert.Equal((100f, 100f, 200f, 200f), (results[1][0].X1, results[1][0].Y1, results[1][0].X2, results[1][0].Y2));
        }

        [Fact]
        public void Detected_keypoints_are_numbered_from_the_first_Halpe26_keypoint()
        {
            var keypoints = new Vector2[26];
            var scores = new float[26];
            keypoints[0] = new Vector2(11, 12);
            scores[0] = 0.8f;
            keypoints[25] = new Vector2(21, 22);

            var poses = new[] { new PoseDetectionResult(keypoints, scores) }.ToKeypointDictionary(TimeSpan.FromSeconds(2));

            var pose = Assert.Single(poses);
            Assert.Equal(26, pose.Count);
            Assert.Equal((11d, 12d, 0.8f), (pose[Halpe26Keypoint.Nose].X, pose[Halpe26Keypoint.Nose].Y, pose[Halpe26Keypoint.Nose].Confidence));
            Assert.Equal((21d, 22d), (pose[Halpe26Keypoint.RightHeel].X, pose[Halpe26Keypoint.RightHeel].Y));
            Assert.Equal(TimeSpan.FromSeconds(2).Ticks, pose[Halpe26Keypoint.Nose].TimestampTicks);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Joint_tree_hangs_from_the_hip_with_offsets_from_each_parent(bool rootAtOrigin)
        {
            // Keypoint k (array index k - 1) sits at (10 k, k).
            var keypoints = Enumerable.Range(1, 26).Select(k => new Vector2(10 * k, k)).ToArray();
            var scores = Enumerable.Range(1, 26).Select(k => k / 100f).ToArray();

            var root = Halpe26ToJointConverter.ConvertToJointStructure(new PoseDetectionResult(keypoints, scores), out var joints, rootAtOrigin);

            Assert.Same(joints[Halpe26Keypoint.Hip], root);
            var hip = (int)Halpe26Keypoint.Hip;
            var origin = rootAtOrigin ? new Vector2(10 * hip, hip) : Vector2.Zero;
            Assert.Equal((10.0 * hip - origin.X, hip - origin.Y), (root.Position.X, root.Position.Y));

            var knee = joints[Halpe26Keypoint.LeftKnee];
            var leftHip = (int)Halpe26Keypoint.LeftHip;
            var leftKnee = (int)Halpe26Keypoint.LeftKnee;
            Assert.Equal(Halpe26Keypoint.LeftKnee.ToString(), knee.Name);
            Assert.Equal((10.0 * leftKnee - origin.X, leftKnee - origin.Y), (knee.Position.X, knee.Position.Y));
            Assert.Equal((10.0 * (leftKnee - leftHip), (double)(leftKnee - leftHip)), (knee.Offset.X, knee.Offset.Y));
            Assert.Equal(leftKnee / 100f, knee.ConfidenceValue);
        }
    }
}
