namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// The sport the native library serves. A manager whose library is not loaded reports the
    /// plain sport radar.
    /// </summary>
    public enum SportTypeEnum : byte
    {
        StSportRadar
    }
}
