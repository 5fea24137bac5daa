/*
 * Copies a BatteryStatus field by field into a new instance with the same external-power, charging
 * and power-level values.
 */
namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    public static class BatteryStatusHelper
    {
        public static void DeepCopy(BatteryStatus input, out BatteryStatus output)
        {
            output = new BatteryStatus
            {
                ExternalPowerConnected = input.ExternalPowerConnected,
                Charging = input.Charging,
                PowerLevel = input.PowerLevel
            };
        }
    }
}
