/*
 * Lists the states a device can report, each tagged with a StringValue text that matches its
 * member name.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Common
{
    public enum DeviceState
    {
        [StringValue("Unavailable")]
        Unavailable,
        [StringValue("Initializing")]
        Initializing,
        [StringValue("Error")]
        Error,
        [StringValue("Disabled")]
        Disabled,
        [StringValue("Ready")]
        Ready
    }
}
