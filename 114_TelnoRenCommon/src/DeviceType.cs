/*
 * Lists kinds of capture hardware, each tagged with a StringValue attribute holding a readable
 * label.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Common
{
    public enum DeviceType
    {
        /// <summary>
        /// Zero, so an uninitialised DeviceType reads as a force plate.
        /// </summary>
        [StringValue("Force plate")]
        ForcePlate = 0,
        [StringValue("Launch monitor")]
        LaunchMonitor = 1,
        [StringValue("Video devices")]
        VideoCapture = 2,
        [StringValue("Pressure sensitive pad")]
        PressurePad = 3,
        [StringValue("Audio devices")]
        AudioDevice = 4
    }
}
