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
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Dual = DualHandedness,
        Single = 2,
        SingleStation = Single,
    }
}
