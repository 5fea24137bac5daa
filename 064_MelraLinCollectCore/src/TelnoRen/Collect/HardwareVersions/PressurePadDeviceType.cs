/*
 * Lists the pressure pad hardware kinds, each with a StringValue display text. Tactilus and the
 * take-driven test members carry Obsolete, so naming them in code raises compiler warnings.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Text;

namespace TelnoRen.Collect.HardwareVersions;

public enum PressurePadDeviceType
{
    /// <summary>
    /// Declaration order fixes the implicit values: Tactilus is 0, BrisaVo 1, Zebris 2 and T7 3, so
    /// reordering these members changes their numbers.
    /// </summary>
    [StringValue("Tactilus")]
    [Obsolete("No longer supported.")]
    Tactilus,
    [StringValue("BrisaVo")]
    BrisaVo,
    [StringValue("Zebris")]
    Zebris,
    [StringValue("T7")]
    T7,

    /// <summary>
    /// ONLY USED IN FAKE HARDWARE SYSTEMS
    /// </summary>
    [StringValue("Take driven PP device - Motion Plate 4")]
    [Obsolete(
        "Do not use this for test devices. Use 'DebugSettings.UseFakeSensorPlateDevices = true' instead (7.0 and older), or the fake hardware systems in master branch as of 2017-01-12.")]
    TestDeviceMp4 = 1004,
    
    /// <summary>
    /// ONLY USED IN FAKE HARDWARE SYSTEMS
    /// </summary>
    [StringValue("Take driven PP device - Balance Plate 1")]
    [Obsolete(
        "Do not use this for test devices. Use 'DebugSettings.UseFakeSensorPlateDevices = true' instead (7.0 and older), or the fake hardware systems in master branch as of 2017-01-12.")]
    TestDeviceBalancePlate1 = 1005,
    
    /// <summary>
    /// ONLY USED IN FAKE HARDWARE SYSTEMS
    /// </summary>
    [StringValue("Take driven PP device - Motion Plate 5")]
    [Obsolete(
        "Do not use this for test devices. Use 'DebugSettings.UseFakeSensorPlateDevices = true' instead (7.0 and older), or the fake hardware systems in master branch as of 2017-01-12.")]
    TestDeviceMotionPlate5 = 1008,

    /// <summary>
    /// Undefined is pinned at 9999, above every test member, and it is the only member without a
    /// StringValue attribute.
    /// </summary>
    Undefined = 9999,
}
