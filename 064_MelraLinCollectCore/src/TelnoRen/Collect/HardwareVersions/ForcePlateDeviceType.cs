/*
 * Lists the force plate hardware kinds. Each StringValue attribute gives a member's display text.
 * Members marked Obsolete make the compiler warn wherever code names them.
 */
using MelraLin.MotionCatalyst.DomainModel.Text;

namespace TelnoRen.Collect.HardwareVersions;

public enum ForcePlateDeviceType
{
    /// <summary>
    /// Implicit values run from 0 to 5, None through AxioForce, so inserting a member before
    /// AxioForce would renumber every member after it.
    /// </summary>
    [StringValue("None")] None,

    /// <summary>
    /// ONLY USED IN FAKE HARDWARE SYSTEMS
    /// </summary>
    [StringValue("Test device")] 
    [Obsolete(
        "Do not use this for test devices. Use 'DebugSettings.UseFakeSensorPlateDevices = true' instead (7.0 and older), or the fake hardware systems in master branch as of 2017-01-12.")]
    TestDevice,

    [StringValue("HBM Spider8")]
    [Obsolete("Do not use, we no longer support this device type.")]
    Spider8,
    [StringValue("National Instruments NI9237")]
    NI9237,
    [StringValue("Torbetro")]
    Torbetro,

    [StringValue("AxioForce")]
    AxioForce,

    /// <summary>
    /// The take-driven test members sit at 1004 and 1008, the same numbers as the Motion Plate 4
    /// and Motion Plate 5 test members of PressurePadDeviceType.
    /// </summary>
    [StringValue("Take driven FP device - Motion Plate 4 (NI9237)")]
    [Obsolete(
        "Do not use this for test devices. Use 'DebugSettings.UseFakeSensorPlateDevices = true' instead (7.0 and older), or the fake hardware systems in master branch as of 2017-01-12.")]
    TestDeviceNI9237 = 1004,

    /// <summary>
    /// ONLY USED IN FAKE HARDWARE SYSTEMS
    /// </summary>
    [StringValue("Take driven FP device - Motion Plate 5 (Torbetro)")]
    [Obsolete(
        "Do not use this for test devices. Use 'DebugSettings.UseFakeSensorPlateDevices = true' instead (7.0 and older), or the fake hardware systems in master branch as of 2017-01-12.")]
    TestDeviceMotionPlate5 = 1008,
}
