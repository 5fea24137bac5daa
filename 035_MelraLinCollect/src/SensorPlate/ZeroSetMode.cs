namespace MelraLin.Collect.SensorPlate
{
    public enum ZeroSetMode
    {
        /// <summary>
        /// Default value, so an unset mode is distinguishable from a deliberate choice.
        /// </summary>
        Undefined,

        // don't run any checks and assume that the plate is completely unloaded
        AssumeNoLoad,

        // Use the presence/absence of storedZero to determine if there may or may not be load
        UseStoredZeroLevelToDetermineLoad,

        // the zero level is given from outside; samples are not used to measure it
        Prescribed
    }
}
