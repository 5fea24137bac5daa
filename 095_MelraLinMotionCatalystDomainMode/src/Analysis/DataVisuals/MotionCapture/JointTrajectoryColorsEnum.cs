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
    }
}
