namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// What triggered a tracking. The value is taken over from the native begin-tracking data
    /// unchecked and only logged, so no member is named here.
    /// </summary>
    public enum TriggerTypesEnum
    {
    }
}
