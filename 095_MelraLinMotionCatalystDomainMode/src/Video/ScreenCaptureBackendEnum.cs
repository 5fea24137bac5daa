/*
 * Screen capture backend choice; Auto is value 0 and the default.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    public enum ScreenCaptureBackendEnum
    {
        Auto,
        Wgc,
        Ddapi
    }
}
