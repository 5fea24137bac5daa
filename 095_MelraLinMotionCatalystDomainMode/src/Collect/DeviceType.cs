/*
 * Kinds of capture hardware. Each StringValue attribute holds its display text, and the Camera
 * aliases share VideoCapture's value, so they compare equal to it.
 */
using MelraLin.MotionCatalyst.DomainModel.Text;
using System.Text.Json.Serialization;

namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public enum DeviceType
    {
        [StringValue("Force plate")]
        ForcePlate,

        [StringValue("Launch monitor")]
        LaunchMonitor,

        [StringValue("Video devices")]
        VideoCapture,

        [StringValue("Pressure sensitive pad")]
        PressurePad,

        [StringValue("Microphone")]
        Microphone,

        // Names the TelnoRen.Model capture code uses (077 CanStartBufferingService, CaptureModelSourceVideo): aliases.
        Camera = VideoCapture,
        /// <summary>
        /// Shares value 2 with VideoCapture and Camera, so a switch cannot list them as separate
        /// cases.
        /// </summary>
        CameraVideo = VideoCapture
    }
}
