/*
 * Maps a trajectory phase to a drawing colour, with the default sharing the skeleton colour from
 * SkeletonUtil.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using static SkeletonUtil;

public static class JointTrajectoryColors
{
    private static readonly RgbColor DefaultColor = SkeletonColor;
    private static readonly RgbColor DownSwingColor = RgbColor.FromHex("#F4F41F");
    private static readonly RgbColor FollowThroughColor = RgbColor.FromHex("#963030");

    public static RgbColor GetColor(JointTrajectoryColorsEnum color = JointTrajectoryColorsEnum.Default)
    {
        // Enum values without a case, including undefined casts, fall back to the default colour.
        return color switch
        {
            JointTrajectoryColorsEnum.Default => DefaultColor,
            JointTrajectoryColorsEnum.Downswing => DownSwingColor,
            JointTrajectoryColorsEnum.FollowThrough => FollowThroughColor,
            _ => DefaultColor
        };
    }
}
