namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// Managed form of the begin-tracking notification, with the native buffers decoded to strings.
    /// </summary>
    public struct BeginTracking
    {
        public string Guid;
        public string TriggerDateTime;
        public byte SensorModel;
        public TriggerTypesEnum TriggerType;
        public float TriggerTimeDelayS;
        public long EpochTime;
    }
}
