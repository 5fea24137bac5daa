/*
 * Shared drawing constants for a pose skeleton: joint and bone sizes, joint colors for selected
 * and unselected states, and a child-to-parent map of Halpe26 keypoints that defines the bones.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

public static class SkeletonUtil
{
	public const double JointRadius = 0.01;
	
	public const double BoneThickness = 1.5;
	
	/// <summary>
	/// Parsed once at type initialization; the selected hover and center colors reuse this value,
	/// so changing it recolors them too.
	/// </summary>
	public static readonly RgbColor SkeletonColor = RgbColor.FromHex("#FF5C00");
	
	/// <summary>
	/// Unselected joints get their own center and hover colors, while selected joints take the
	/// skeleton color for both.
	/// </summary>
	public static readonly RgbColor JointNotSelectedHoverCircleColor = RgbColor.FromHex("#FFFFFF");
	
	public static readonly RgbColor JointSelectedHoverCircleColor = SkeletonColor;
	
	public static readonly RgbColor JointNotSelectedCenterColor = RgbColor.FromHex("#20B2AA");
	
	public static readonly RgbColor JointSelectedCenterColor = SkeletonColor;
	
	public static readonly RgbColor JointBorderColor = RgbColor.FromHex("#0000CD");
	
	/// <summary>
	/// Maps each keypoint to its parent, so the 26 entries yield 25 bones because Hip, the root,
	/// maps to None. Following parents traces a limb back to the root, for example LeftWrist to
	/// LeftElbow to LeftShoulder to Neck to Hip.
	/// </summary>
	public static readonly Dictionary<Halpe26Keypoint, Halpe26Keypoint> JointConnections = new()
	{
		{ Halpe26Keypoint.Hip, Halpe26Keypoint.None },
		{ Halpe26Keypoint.LeftHip, Halpe26Keypoint.Hip },
		{ Halpe26Keypoint.RightHip, Halpe26Keypoint.Hip },
		{ Halpe26Keypoint.Neck, Halpe26Keypoint.Hip },
		{ Halpe26Keypoint.LeftShoulder, Halpe26Keypoint.Neck },
		{ Halpe26Keypoint.RightShoulder, Halpe26Keypoint.Neck },
		{ Halpe26Keypoint.Head, Halpe26Keypoint.Neck },
		{ Halpe26Keypoint.Nose, Halpe26Keypoint.Head },
		{ Halpe26Keypoint.LeftEye, Halpe26Keypoint.Nose },
		{ Halpe26Keypoint.RightEye, Halpe26Keypoint.Nose },
		{ Halpe26Keypoint.LeftEar, Halpe26Keypoint.LeftEye },
		{ Halpe26Keypoint.RightEar, Halpe26Keypoint.RightEye },
		{ Halpe26Keypoint.LeftElbow, Halpe26Keypoint.LeftShoulder },
		{ Halpe26Keypoint.LeftWrist, Halpe26Keypoint.LeftElbow },
		{ Halpe26Keypoint.RightElbow, Halpe26Keypoint.RightShoulder },
		{ Halpe26Keypoint.RightWrist, Halpe26Keypoint.RightElbow },
		{ Halpe26Keypoint.LeftKnee, Halpe26Keypoint.LeftHip },
		{ Halpe26Keypoint.LeftAnkle, Halpe26Keypoint.LeftKnee },
		{ Halpe26Keypoint.RightKnee, Halpe26Keypoint.RightHip },
		{ Halpe26Keypoint.RightAnkle, Halpe26Keypoint.RightKnee },
		{ Halpe26Keypoint.LeftBigToe, Halpe26Keypoint.LeftAnkle },
		{ Halpe26Keypoint.LeftSmallToe, Halpe26Keypoint.LeftAnkle },
		{ Halpe26Keypoint.LeftHeel, Halpe26Keypoint.LeftAnkle },
		{ Halpe26Keypoint.RightBigToe, Halpe26Keypoint.RightAnkle },
		{ Halpe26Keypoint.RightSmallToe, Halpe26Keypoint.RightAnkle },
		{ Halpe26Keypoint.RightHeel, Halpe26Keypoint.RightAnkle }
	};
}
