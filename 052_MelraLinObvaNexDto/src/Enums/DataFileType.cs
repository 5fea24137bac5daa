/*
 * Kinds of data file, numbered implicitly from ForcePlate (0) to MotionCapture (4).
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum DataFileType
    {
        ForcePlate,

        Pressure,

        DataXml,

        LaunchMonitor,

        MotionCapture,
    }
}
