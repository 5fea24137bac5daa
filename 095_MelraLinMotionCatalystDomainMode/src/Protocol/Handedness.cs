namespace MelraLin.MotionCatalyst.DomainModel.Protocol
{
    /// <summary>
    /// Right is 0 and the default.
    /// </summary>
    public enum Handedness
    {
        Right,
        Left,
        // Names 110 CurrentStanceForceAnalysisLive and 071 TakeCaptureJobVM use. ToString may print an alias.
        RightHanded = Right,
        LeftHanded = Left
    }
}
