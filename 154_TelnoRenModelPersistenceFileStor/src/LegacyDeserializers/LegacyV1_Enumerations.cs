/*
 * Unit and force plate device enums for the first file format. Values count up from zero in
 * declared order, so a stored integer picks the member at that position.
 */
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
    public enum LegacyV1_SIUnitTypes
    {
        Undefined = 0,
        Error,
        Generic,
        KiloNewton,
        Kilogram,
        Percent,
        Seconds,
        Newton,
        Newtonmeter,
        Meter,
        Centimeter,
        Millimeter,
        Volt
    }

    public enum LegacyV1_ForcePlateDeviceType
    {
        None = 0,
        TestDevice,
        Spider8,
        NI9237
    }

}
