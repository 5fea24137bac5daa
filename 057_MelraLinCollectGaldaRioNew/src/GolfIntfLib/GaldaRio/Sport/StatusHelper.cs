/*
 * Builds a managed Status from a native status record by copying each flag and the DSP
 * temperature, and casting the raw IoStatus number to IoStatusEnum.
 */
namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    public static class StatusHelper
    {
        public static void StatusFromNative(NativeStatus native, out Status managed)
        {
            // The enum cast does no range check, so a raw value with no named member is kept as
            // that number; Receiver's status handler throws on it.
            managed = new Status()
            {
                Active = native.Active,
                IoStatus = (IoStatusEnum)native.IoStatus,
                AvrConnected = native.AvrConnected,
                DspPowerOff = native.DspPowerOff,
                Leveling = native.Leveling,
                DspConnected = native.DspConnected,
                DspArming = native.DspArming,
                DspArmed = native.DspArmed,
                DspTracking = native.DspTracking,
                DspTemperature = native.DspTemperature,
                PowerSaveMode = native.PowerSaveMode
            };
        }
    }
}
