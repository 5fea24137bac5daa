namespace MelraLin.MotionCatalyst.DomainModel.Protocol
{
    /// <summary>
    /// Right is 0 and the default.
    /// </summary>
    public enum Handedness
    {
        Right,
        Left
    }
}
