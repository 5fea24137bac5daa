namespace MotionCatalyst.Settings.Program
{
    public enum StationConfiguration
    {
        /// <summary>
        /// Custom is value 0 and is the default.
        /// </summary>
        Custom,
        /// <summary>
        /// Two stations facing each other, each with a force plate.
        /// </summary>
        DualHandedness,
    }
}
