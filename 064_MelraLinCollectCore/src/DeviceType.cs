using MelraLin.MotionCatalyst.DomainModel.Text;

namespace MelraLin.Collect.Core
{
    /// <summary>
    /// The StringValue attributes hold the display text, so renaming a member does not change what
    /// users see.
    /// </summary>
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
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        PressureSensorPlate = PressurePad,
    }
}
