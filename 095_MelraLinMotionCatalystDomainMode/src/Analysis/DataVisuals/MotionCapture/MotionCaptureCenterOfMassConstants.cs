/*
 * Holds body-segment tables for estimating a centre of mass from pose keypoints, drawn from
 * Winter's anthropometric data. LinksCoMInfo ties each segment to the Halpe26 keypoints that bound
 * it. CoMMassConstants gives each segment's share of body mass by gender. CoMSegConstants gives
 * where along each segment its centre of mass lies. All three share the
 * MotionCaptureCenterOfMassBodyLines keys, so a caller can read one segment's keypoints, mass
 * share and position ratio together.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// In each LinksCoMInfo array the first pair is right then left at one end of the segment and
    /// the second pair is right then left at the other, e.g. Thigh is both hips then both knees.
    /// Foot has three pairs: big toes, small toes and heels. Hand has entries in the gender tables
    /// but no keypoint list here. Mass shares are per side for limbs: counting arms, forearms,
    /// hands, thighs, lower legs and feet twice, the male values sum to 0.9996 and the female ones
    /// to 1.0022. Other mass values are rounded to four places, e.g. hand (0.005 + 0.0065) / 2 =
    /// 0.00575 becomes 0.0058.
    /// </summary>
    public static class MotionCaptureCenterOfMassConstants
    {
        //Winter, D.A. - Biomechanics and Motor Control of Human Movement

        public static readonly Dictionary<MotionCaptureCenterOfMassBodyLines, Halpe26Keypoint[]> LinksCoMInfo
            = new Dictionary<MotionCaptureCenterOfMassBodyLines, Halpe26Keypoint[]>()
            {
                [MotionCaptureCenterOfMassBodyLines.HeadNeck] = [Halpe26Keypoint.RightShoulder, Halpe26Keypoint.LeftShoulder, Halpe26Keypoint.RightEar, Halpe26Keypoint.LeftEar],
                [MotionCaptureCenterOfMassBodyLines.Trunk] = [Halpe26Keypoint.RightShoulder, Halpe26Keypoint.LeftShoulder, Halpe26Keypoint.RightHip, Halpe26Keypoint.LeftHip],
                [MotionCaptureCenterOfMassBodyLines.UpperArm] = [Halpe26Keypoint.RightShoulder, Halpe26Keypoint.LeftShoulder, Halpe26Keypoint.RightElbow, Halpe26Keypoint.LeftElbow],
                [MotionCaptureCenterOfMassBodyLines.ForeArm] = [Halpe26Keypoint.RightElbow, Halpe26Keypoint.LeftElbow, Halpe26Keypoint.RightWrist, Halpe26Keypoint.LeftWrist],
                [MotionCaptureCenterOfMassBodyLines.Thigh] = [Halpe26Keypoint.RightHip, Halpe26Keypoint.LeftHip, Halpe26Keypoint.RightKnee, Halpe26Keypoint.LeftKnee],
                [MotionCaptureCenterOfMassBodyLines.LowerLeg] = [Halpe26Keypoint.RightKnee, Halpe26Keypoint.LeftKnee, Halpe26Keypoint.RightAnkle, Halpe26Keypoint.LeftAnkle],
                [MotionCaptureCenterOfMassBodyLines.Foot] = [Halpe26Keypoint.RightBigToe, Halpe26Keypoint.LeftBigToe, Halpe26Keypoint.RightSmallToe, Halpe26Keypoint.LeftSmallToe, Halpe26Keypoint.RightHeel, Halpe26Keypoint.LeftHeel],
            };

        //Table 4.1 Winter, D.A. Biomechanics and Motor Control of Human Movement

        public static readonly Dictionary<GenderEnum, Dictionary<MotionCaptureCenterOfMassBodyLines, double>> CoMMassConstants
            = new Dictionary<GenderEnum, Dictionary<MotionCaptureCenterOfMassBodyLines, double>>()
            {
                [GenderEnum.Female] = new()
                {
                    [MotionCaptureCenterOfMassBodyLines.HeadNeck] = 0.082,
                    [MotionCaptureCenterOfMassBodyLines.Trunk] = 0.4522,
                    [MotionCaptureCenterOfMassBodyLines.UpperArm] = 0.029,
                    [MotionCaptureCenterOfMassBodyLines.ForeArm] = 0.0157,
                    [MotionCaptureCenterOfMassBodyLines.Hand] = 0.005,
                    [MotionCaptureCenterOfMassBodyLines.Thigh] = 0.1175,
                    [MotionCaptureCenterOfMassBodyLines.LowerLeg] = 0.0535,
                    [MotionCaptureCenterOfMassBodyLines.Foot] = 0.0133
                },
                [GenderEnum.Male] = new()
                {
                    [MotionCaptureCenterOfMassBodyLines.HeadNeck] = 0.0826,
                    [MotionCaptureCenterOfMassBodyLines.Trunk] = 0.468,
                    [MotionCaptureCenterOfMassBodyLines.UpperArm] = 0.0325,
                    [MotionCaptureCenterOfMassBodyLines.ForeArm] = 0.0187,
                    [MotionCaptureCenterOfMassBodyLines.Hand] = 0.0065,
                    [MotionCaptureCenterOfMassBodyLines.Thigh] = 0.105,
                    [MotionCaptureCenterOfMassBodyLines.LowerLeg] = 0.0475,
                    [MotionCaptureCenterOfMassBodyLines.Foot] = 0.0143
                },
                [GenderEnum.Other] = new()
                {
                    [MotionCaptureCenterOfMassBodyLines.HeadNeck] = 0.0823, //Average of male and female
                    [MotionCaptureCenterOfMassBodyLines.Trunk] = 0.4601,
                    [MotionCaptureCenterOfMassBodyLines.UpperArm] = 0.0308,
                    [MotionCaptureCenterOfMassBodyLines.ForeArm] = 0.0172,
                    [MotionCaptureCenterOfMassBodyLines.Hand] = 0.0058,
                    [MotionCaptureCenterOfMassBodyLines.Thigh] = 0.1113,
                    [MotionCaptureCenterOfMassBodyLines.LowerLeg] = 0.0505,
                    [MotionCaptureCenterOfMassBodyLines.Foot] = 0.0138
                }
            };

        /// <summary>
        /// Gives each segment's centre-of-mass position as a fraction of that segment's length, so
        /// every value lies between 0 and 1. For example, a 0.40 m male thigh with ratio 0.433 puts
        /// the point 0.1732 m along it. HeadNeck, Hand and Foot have the same value for all three
        /// genders. Each Other value is the mean of the female and male ones, e.g. trunk (0.390 +
        /// 0.445) / 2 = 0.4175.
        /// </summary>
        public static readonly Dictionary<GenderEnum, Dictionary<MotionCaptureCenterOfMassBodyLines, double>> CoMSegConstants
            = new Dictionary<GenderEnum, Dictionary<MotionCaptureCenterOfMassBodyLines, double>>()
            {
                [GenderEnum.Female] = new()
                {
                    [MotionCaptureCenterOfMassBodyLines.HeadNeck] = 0.550,
                    [MotionCaptureCenterOfMassBodyLines.Trunk] = 0.390,
                    [MotionCaptureCenterOfMassBodyLines.UpperArm] = 0.458,
                    [MotionCaptureCenterOfMassBodyLines.ForeArm] = 0.434,
                    [MotionCaptureCenterOfMassBodyLines.Hand] = 0.468,
                    [MotionCaptureCenterOfMassBodyLines.Thigh] = 0.428,
                    [MotionCaptureCenterOfMassBodyLines.LowerLeg] = 0.419,
                    [MotionCaptureCenterOfMassBodyLines.Foot] = 0.500
                },
                [GenderEnum.Male] = new()
                {
                    [MotionCaptureCenterOfMassBodyLines.HeadNeck] = 0.550,
                    [MotionCaptureCenterOfMassBodyLines.Trunk] = 0.445,
                    [MotionCaptureCenterOfMassBodyLines.UpperArm] = 0.436,
                    [MotionCaptureCenterOfMassBodyLines.ForeArm] = 0.430,
                    [MotionCaptureCenterOfMassBodyLines.Hand] = 0.468,
                    [MotionCaptureCenterOfMassBodyLines.Thigh] = 0.433,
                    [MotionCaptureCenterOfMassBodyLines.LowerLeg] = 0.434,
                    [MotionCaptureCenterOfMassBodyLines.Foot] = 0.500
                },
                [GenderEnum.Other] = new()
                {
                    [MotionCaptureCenterOfMassBodyLines.HeadNeck] = 0.550,
                    [MotionCaptureCenterOfMassBodyLines.Trunk] = 0.4175,
                    [MotionCaptureCenterOfMassBodyLines.UpperArm] = 0.447,
                    [MotionCaptureCenterOfMassBodyLines.ForeArm] = 0.432,
                    [MotionCaptureCenterOfMassBodyLines.Hand] = 0.468,
                    [MotionCaptureCenterOfMassBodyLines.Thigh] = 0.4305,
                    [MotionCaptureCenterOfMassBodyLines.LowerLeg] = 0.4265,
                    [MotionCaptureCenterOfMassBodyLines.Foot] = 0.500
                }
            };
    }
}
