namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// Managed form of the radar status, copied field by field from <see cref="NativeStatus"/>.
    /// </summary>
    public struct Status
    {
        public bool Active;
        public IoStatusEnum IoStatus;
        public bool AvrConnected;
        public bool DspPowerOff;
        public bool Leveling;
        public bool DspConnected;
        public bool DspArming;
        public bool DspArmed;
        public bool DspTracking;
        public int DspTemperature;
        public bool PowerSaveMode;
    }
}
