using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// Native layout of the begin-tracking notification: the shot guid and trigger time as inline,
    /// NUL-padded 255-byte UTF-8 buffers, then the sensor model, the raw trigger type, the trigger
    /// delay in seconds and the epoch time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeBeginTracking
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] Guid;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] TriggerDateTime;

        public byte SensorModel;
        public int TriggerType;
        public float TriggerTimeDelayS;
        public long EpochTime;
    }
}
