/*
 * Mobile camera stream kinds with fixed int values; 3 and 5 are unassigned.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    public enum MobileCameraStreamTypeEnum : int
    {
        Control = 0,
        SyncControl = 1,
        Preview = 2,
        FileTransfer = 4,
        Metadata = 6
    }
}
