namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Colour group for joint trajectories. Default is value 0.
    /// </summary>
    public enum JointTrajectoryColorsEnum
    {
        Default,
        Downswing,
        FollowThrough,
        // Names 110 MotionCaptureJointTrajectoryPlaybackModel uses (backswing is drawn in the default colour).
        BackswingMotionColor = Default,
        DownswingMotionColor = Downswing,
        FollowThroughMotionColor = FollowThrough,
    }
}
