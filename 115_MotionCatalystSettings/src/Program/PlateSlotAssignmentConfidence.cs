namespace MotionCatalyst.Settings.Program
{
    public enum PlateSlotAssignmentConfidence
    {
        /// <summary>
        /// Full is value 0 and is the default.
        /// </summary>
        Full,
        StationOnly,
        None,
        /// <summary>
        /// Reported for a confidence that was never set; not written to the settings file.
        /// </summary>
        Unknown
    }
}
