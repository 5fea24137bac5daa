/*
 * Names the supported force plate hardware, each with a display string given by the StringValue
 * attribute.
 */
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces
{
    public enum ForcePlateDeviceType
    {
        /// <summary>
        /// None is first, so a default ForcePlateDeviceType value is None.
        /// </summary>
        [StringValue("None")]
        None,
        [StringValue("Test device")]
        TestDevice,
        [StringValue("HBM Spider8")]
        Spider8,
        [StringValue("National Instruments NI9237")]
        NI9237
    }
}
