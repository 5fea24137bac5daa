namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Body segments for centre-of-mass lines. Values are implicit, from HeadNeck = 0 to Foot = 7.
    /// </summary>
    public enum MotionCaptureCenterOfMassBodyLines
    {
        HeadNeck,
        Trunk,
        UpperArm,
        ForeArm,
        Hand,
        Thigh,
        LowerLeg,
        Foot
    }
}
