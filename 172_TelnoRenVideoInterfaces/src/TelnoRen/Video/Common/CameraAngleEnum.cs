namespace TelnoRen.Video.Common
{
    /// <summary>
    /// Camera angle of a video source. NotSet is first, so a default value reads as no angle
    /// chosen; DefaultAngle is an angle the user did not name.
    /// </summary>
    public enum CameraAngleEnum
    {
        NotSet,
        DefaultAngle,
        DownTheLine,
        Topdown,
        LeftFaceOn,
        RightFaceOn,
        FreeHand
    }
}
