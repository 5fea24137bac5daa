/*
 * Converts a native begin-tracking record into a managed BeginTracking by decoding its two byte
 * fields as UTF-8 text and copying or casting the rest.
 */
namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    using System.Text;

    public static class BeginTrackingHelper
    {
        public static void BeginTrackingFromNative(NativeBeginTracking native, out BeginTracking managed)
        {
            managed = new BeginTracking();

            UTF8Encoding enc = new UTF8Encoding(true, false);
            // Decoding replaces invalid bytes instead of throwing, and NUL characters are trimmed
            // from both ends, so zero padding in the native bytes does not reach the string.
            managed.Guid = enc.GetString(native.Guid).Trim(new char[] { '\0' });
            managed.TriggerDateTime = enc.GetString(native.TriggerDateTime).Trim(new char[] { '\0' });
            managed.SensorModel = native.SensorModel;
            managed.TriggerType = (TriggerTypesEnum) native.TriggerType;
            managed.TriggerTimeDelayS = native.TriggerTimeDelayS;
            managed.EpochTime = native.EpochTime;
        }
    }
}
